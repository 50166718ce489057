/*
 * Fades an inventory button in and out through its CanvasGroup alpha, using a FloatTween that
 * Update advances each frame. The button starts invisible and takes no input. Show and Hide switch
 * input on or off at once and then fade over half a second. HideAndDestroy also removes the object
 * once the fade out has finished.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InventoryButton : MonoBehaviour {
	public Image image;
	CanvasGroup _canvasGroup;
	CanvasGroup canvasGroup { get {
			if (_canvasGroup == null) _canvasGroup = GetComponent<CanvasGroup>();
			return _canvasGroup;
		} }
	Button button;

	FloatTween alphaTween = new FloatTween();
	public void SetIcon(Sprite icon) { image.sprite = icon; }
	void Awake() {
		canvasGroup.alpha = 0;
		canvasGroup.interactable = canvasGroup.blocksRaycasts = false;
		alphaTween.OnChange += alphaTween_OnChange;
		button = GetComponent<Button>();
		// Without keyboard control, navigation is turned off so that directional input cannot move
		// the selection onto this button.
		if (!WanderlustPlatform.keyboardControl) if (button) button.navigation = new Navigation() { mode = Navigation.Mode.None };
	}
	void alphaTween_OnChange(float t) {
		canvasGroup.alpha = t;
	}
	public void Show() {
		canvasGroup.interactable = canvasGroup.blocksRaycasts = true;
		// Resets any hover state the button kept while it was hidden, before the fade in starts.
		button.OnPointerExit(null);
		alphaTween.Tween(canvasGroup.alpha, 1, .5f);
	}
	public void SetInteractable(bool en) { button.interactable = en; }
	internal bool canInteract { get { return button.interactable && canvasGroup.interactable; } }
	public void Hide() {
		canvasGroup.interactable = canvasGroup.blocksRaycasts = false;
		alphaTween.Tween(canvasGroup.alpha, 0, .5f);
	}
	bool destroyWhenHidden;
	public void HideAndDestroy() {
		canvasGroup.interactable = canvasGroup.blocksRaycasts = false;
		destroyWhenHidden = true;
		alphaTween.Tween(canvasGroup.alpha, 0, .5f);
	}
	void Update() {
		if (alphaTween.tweening) { alphaTween.Loop(); return; }
		// Destruction is checked only on frames where no tween is running and alpha is exactly 0.
		if (destroyWhenHidden && canvasGroup.alpha == 0) {
			Destroy(gameObject);
		}
	}
}

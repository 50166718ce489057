/*
 * Shows one inventory entry as name text, an icon and a button whose click action can be replaced.
 * Awake scales both labels and the row height by the game's text scale factor and starts with the
 * button disabled. SetButton switches between the plain look and the button look through padding,
 * background and extra graphics.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryItemWidget : MonoBehaviour {
	public TextMeshProUGUI nameText, nameText2;
	public ButtonEx button;
	public Image icon;
	public RectTransform layout_button, layout_text;
	public Image buttonBackground;
	public RectOffset standardPadding, buttonPadding;
	public Sprite Icon { set { icon.sprite = value; } }
	public string Name { get { return nameText.text; } set { nameText2.text = nameText.text = value; } }
	/// <summary>
	/// Old listeners are removed first, so each click runs only the latest action.
	/// </summary>
	public UnityEngine.Events.UnityAction Action { set { button.onClick.RemoveAllListeners(); button.onClick.AddListener(value); } }
	public bool shouldBeInteractable { get; private set; }
	public void SetButton(bool en) {
		shouldBeInteractable = en;
		button.interactable = en;
		layout_text.gameObject.SetActive(false);
		if (buttonBackground) buttonBackground.enabled = en;
		if (!button.showExtraTargetGraphicsOnlyOnMouseover) foreach (var g in button.extraTargetGraphics) {
				g.enabled = en;
			}
		GetComponent<LayoutGroup>().padding = en ? buttonPadding : standardPadding;
		if (en) {
			var cg = GetComponent<CanvasGroup>();
			if (cg == null) cg = gameObject.AddComponent<CanvasGroup>();
			// For half a second the CanvasGroup blocks raycasts but ignores clicks, so a click
			// that arrives just after the button appears is swallowed.
			cg.interactable = false;
			cg.blocksRaycasts = true;
			// The coroutine runs on the Main singleton instead of on this widget.
			MonoSingleton<Main>.Instance.StartCoroutine(SetButton__(cg));
		}
	}
	System.Collections.IEnumerator SetButton__(CanvasGroup cg) {
		yield return new WaitForSeconds(0.5f);
		// Skips the change if the CanvasGroup was destroyed during the wait.
		if (cg) cg.interactable = true;
	}
	void Awake() {
		var rt = (transform as RectTransform);
		float tsf = MonoSingleton<Main>.Instance.gameState.textScaleFactor;
		nameText.fontSize = nameText.fontSize * tsf;
		nameText2.fontSize = nameText2.fontSize * tsf;
		// The row height is scaled too, so the larger text still fits: a height of 40 with a
		// factor of 1.5 becomes 60.
		rt.SetHeight(rt.GetHeight() * tsf);
		button.interactable = false;
	}
}

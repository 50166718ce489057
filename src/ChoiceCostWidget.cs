/*
 * A fading label for a choice's cost, shown only when the showCosts setting is on. ShouldBeVisible
 * records whether the cost applies. With ShowOnMouseOverOnly set, the label appears only on
 * mouse-over; otherwise Show fades it in straight away. Update advances the alpha tween, and the
 * object deactivates when a fade ends at zero.
 */
using UnityEngine;
using TMPro;

public class ChoiceCostWidget : MonoBehaviour {
    CanvasGroup canvasGroup;
    TextMeshProUGUI text;
    public bool ShouldBeVisible;

    FloatTween alphaTween = new FloatTween();
    public bool ShowOnMouseOverOnly;
    bool shouldBeVisibleAfterStart;

    void Awake () {
        // The inspector value is saved here so that Reset can restore it.
        shouldBeVisibleAfterStart = ShouldBeVisible;
        canvasGroup = GetComponent<CanvasGroup>();
        text = GetComponentInChildren<TextMeshProUGUI>();

        alphaTween.OnChange += ChangeAlpha;
        alphaTween.OnComplete += EndAlphaChange;

        Reset();

        // Touch input has no hover, so on touch platforms the cost is always shown in full.
        if (WanderlustPlatform.touch)
            ShowOnMouseOverOnly = false;
    }

    public void Reset() {
        canvasGroup.alpha = 0;
        gameObject.SetActive(false);
        ShouldBeVisible = shouldBeVisibleAfterStart;
        SetText(string.Empty);
    }

    public void Show() {
        if (!MonoSingleton<Settings>.Instance.showCosts)
            return;

        // The parent is activated first, because it may be inactive and would otherwise keep this
        // object hidden.
        transform.parent.gameObject.SetActive(true);
        ShouldBeVisible = true;
        if (!ShowOnMouseOverOnly) {
            gameObject.SetActive(true);
            alphaTween.Tween(canvasGroup.alpha, 1, .4f);
        }
    }

    public void Hide() {
        alphaTween.Tween(canvasGroup.alpha, 0, .4f);
        ShouldBeVisible = false;
    }

    void EndAlphaChange() {
        // The object is deactivated only when a fade ends at zero; a finished fade-in leaves it
        // active.
        if (canvasGroup.alpha == 0)
            gameObject.SetActive(false);
    }

    void ChangeAlpha(float a) {
        canvasGroup.alpha = a;
    }

    public void SetText(string t) {
        text.text = t;
    }

    void Update() {
        if (alphaTween.tweening)
            alphaTween.Loop();
    }

    public void OnStartMouseOver() {
        // Mouse-over fades use a 0.1 second tween, faster than the 0.4 seconds used by Show and
        // Hide.
        if (ShouldBeVisible && ShowOnMouseOverOnly) {
            transform.parent.gameObject.SetActive(true);
            gameObject.SetActive(true);
            alphaTween.Tween(canvasGroup.alpha, 1, .1f);
        }
    }

    public void OnEndMouseOver() {
        if (ShouldBeVisible && ShowOnMouseOverOnly) {
            alphaTween.Tween(canvasGroup.alpha, 0, .1f);
        }
    }
}

/*
 * The in-game pause button. Clicking it, or pressing Pause while it can be clicked, pauses the
 * game: Main.paused then hides this button and opens the settings view, and resuming shows it
 * again. GameState fades it in when a story starts and hides it on leaving; ink can disable it
 * ("enable-pause-button").
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsButton : MonoBehaviour
{
	FloatTween alphaTween = new FloatTween();

	CanvasGroup _canvasGroup;
	CanvasGroup canvasGroup { get {
			if (_canvasGroup == null) _canvasGroup = GetComponent<CanvasGroup>();
			return _canvasGroup;
		} }
	Button button { get { return GetComponent<Button>(); } }

	void Awake()
	{
		alphaTween.OnChange += a => canvasGroup.alpha = a;
		button.onClick.AddListener(OnClick);
	}

	public void Show()
	{
		alphaTween.Stop();
		canvasGroup.alpha = 1f;
		canvasGroup.interactable = canvasGroup.blocksRaycasts = true;
	}

	public void Hide()
	{
		alphaTween.Stop();
		canvasGroup.alpha = 0f;
		canvasGroup.interactable = canvasGroup.blocksRaycasts = false;
	}

	public void FadeIn()
	{
		canvasGroup.interactable = canvasGroup.blocksRaycasts = true;
		alphaTween.Tween(canvasGroup.alpha, 1f, .5f);
	}

	public void SetInteractable(bool interactable)
	{
		button.interactable = interactable;
	}

	public void OnClick()
	{
		MonoSingleton<Main>.Instance.paused = true;
	}

	void Update()
	{
		if (alphaTween.tweening)
			alphaTween.Loop();

		if (WanderlustInput.PauseButtonPressed && canvasGroup.interactable && button.interactable)
			OnClick();
	}
}

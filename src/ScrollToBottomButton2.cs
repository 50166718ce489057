/*
 * Shows a button while the list content is away from its end, and scrolls the content to its end
 * when the button is clicked. Both the fade and the scroll run through tweens that are advanced
 * every Update and pass their values back through OnChange handlers.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollToBottomButton2 : MonoBehaviour
{
	public ScrollRect scrollRect;
	public FloatTween alphaTween = new FloatTween();
	public FloatTween posTween = new FloatTween();
	private bool visible;

	CanvasGroup canvasGroup
	{
		get
		{
			return GetComponent<CanvasGroup>();
		}
	}

	void Awake()
	{
		alphaTween.OnChange += OnChangeAlphaTween;
		posTween.OnChange += OnChangePosTween;
		canvasGroup.alpha = 0;
	}

	void OnChangeAlphaTween(float currentValue)
	{
		canvasGroup.alpha = currentValue;
	}

	void OnChangePosTween(float currentValue)
	{
		scrollRect.content.anchoredPosition = new Vector2(0, currentValue);
	}

	void Update()
	{
		alphaTween.Loop();
		posTween.Loop();

		// Content within 20 units of its full height counts as being at the bottom.
		if (scrollRect.content.anchoredPosition.y < scrollRect.content.sizeDelta.y - 20)
		{
			if (!visible)
			{
				FadeIn();
			}
		}
		else
		{
			if (visible)
			{
				FadeOut();
			}
		}
	}

	/// <summary>
	/// The fade starts from the current alpha, so an interrupted fade carries on smoothly. The
	/// list's own buttons are disabled while this button is showing.
	/// </summary>
	public void FadeIn()
	{
		visible = true;
		EnableButtons(false);
		alphaTween.Tween(canvasGroup.alpha, 1, .4f, AnimationCurve.EaseInOut(0, 0, 1, 1));
	}

	public void FadeOut()
	{
		visible = false;
		EnableButtons(true);
		alphaTween.Tween(canvasGroup.alpha, 0, .2f, AnimationCurve.EaseInOut(0, 0, 1, 1));
	}

	public void OnClick()
	{
		var from = scrollRect.content.anchoredPosition.y;
		var to = scrollRect.content.sizeDelta.y;
		posTween.Tween(from, to, .3f);
	}

	void EnableButtons(bool state)
	{
		var buttons = scrollRect.GetComponentsInChildren<Button>();
		foreach (var button in buttons)
		{
			button.interactable = state;
		}
	}
}

/*
 * Extends the Unity UI button with extra graphics that follow its colour states, targets scaled on
 * hover, objects shown while selected, cursor changes and default UI sounds. Pointer enter, click
 * and exit drive the feedback for mouse users, while select and deselect drive the same feedback
 * only when keyboard control is on. Init sets the resting state and runs from Awake in play mode.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonEx : Button
{
	/// <summary>
	/// Tinted from the button's ColorBlock on each state change, alongside the built-in target
	/// graphic.
	/// </summary>
	public Graphic[] extraTargetGraphics = new Graphic[0];
	public bool showExtraTargetGraphicsOnlyOnMouseover = false;

	public RectTransform[] targetsToScaleOnMouseover = new RectTransform[0];
	public float scaleOnMouseOver = 1.0f;

	public GameObject[] showOnSelect = new GameObject[0];

	public bool playDefaultSounds = true;

	/// <summary>
	/// Hides the base property, so setting it through a ButtonEx reference also recolours the extra
	/// graphics; a setter call through a Button reference does not.
	/// </summary>
	public new bool interactable
	{
		get { return base.interactable; }
		set {
			base.interactable = value;
            foreach (var graphic in extraTargetGraphics)
            {
                graphic.color = value ? colors.normalColor : colors.disabledColor;
            }
        }
	}

	protected override void Awake()
	{
		base.Awake();

		// Selectable also runs Awake in edit mode, so the setup below happens only in play mode.
		if (!Application.isPlaying)
			return;

		if (!WanderlustPlatform.keyboardControl)
		{
			//Don't allow keyboard controls in consoles - just mouse
			navigation = new UnityEngine.UI.Navigation { mode = UnityEngine.UI.Navigation.Mode.None };
		}

		Init();
	}

	/// <summary>
	/// Restores the resting state: extras coloured by interactable and hidden when they are
	/// hover-only, and every showOnSelect object turned off.
	/// </summary>
	public void Init()
	{
		foreach (var graphic in extraTargetGraphics)
		{
			graphic.color = interactable ? colors.normalColor : colors.disabledColor;

			if (showExtraTargetGraphicsOnlyOnMouseover)
			{
				graphic.enabled = false;
			}
		}

		foreach (var obj in showOnSelect)
		{
			obj.SetActive(false);
		}
	}

	public override void OnPointerEnter (PointerEventData eventData)
	{
		base.OnPointerEnter (eventData);

		// A disabled button still gets base handling but no sound, tint, scale or cursor change.
		if (!interactable)
			return;

        if (playDefaultSounds)
        {
            Main.Instance.AudioPlayer.PlayFModEvent("event:/UI/mouseover");
        }

		foreach(var graphic in extraTargetGraphics)
		{
			if (showExtraTargetGraphicsOnlyOnMouseover)
			{
				graphic.enabled = true;
			}
			graphic.color = colors.highlightedColor;
		}

		foreach(var transform in targetsToScaleOnMouseover)
		{
			// Uniform scale, e.g. 1.1 enlarges by 10%; exit and deselect reset it to exactly 1.
			transform.localScale = new Vector3(scaleOnMouseOver, scaleOnMouseOver, scaleOnMouseOver);
		}

		Main.SetCursor(CursorType.button_over);
	}

	public override void OnPointerExit(PointerEventData eventData)
	{
		base.OnPointerExit(eventData);

		if (!interactable)
			return;
		
		foreach (var graphic in extraTargetGraphics)
		{
			graphic.color = colors.normalColor;

			if (showExtraTargetGraphicsOnlyOnMouseover)
			{
				graphic.enabled = false;
			}
		}

        foreach (var transform in targetsToScaleOnMouseover)
        {
            transform.localScale = new Vector3(1f, 1f, 1f);
        }

        Main.SetCursor(CursorType.standard);
	}

	/// <summary>
	/// Disabled buttons return before base handling, so onClick is not invoked. Otherwise the
	/// pressed tint is applied before base.OnPointerClick runs the listeners.
	/// </summary>
	public override void OnPointerClick(PointerEventData eventData)
	{
		if (!interactable)
			return;

		if (playDefaultSounds)
		{
			Main.Instance.AudioPlayer.PlayFModEvent("event:/UI/choice");
		}

		foreach (var graphic in extraTargetGraphics)
		{
			if (showExtraTargetGraphicsOnlyOnMouseover)
			{
				graphic.enabled = true;
			}

			graphic.color = colors.pressedColor;
		}

		base.OnPointerClick(eventData);
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		// Pressed cursor lasts until OnPointerUp sets it back to standard.
		Main.SetCursor(CursorType.button_pressed);
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);
		Main.SetCursor(CursorType.standard);
	}

	public override void OnSelect(BaseEventData eventData)
	{
		base.OnSelect(eventData);
		// Selection mirrors hover only with keyboard control, so selection caused by pointer use
		// on other setups adds no highlight.
		if (WanderlustPlatform.keyboardControl)
		{
            if (playDefaultSounds)
            {
                Main.Instance.AudioPlayer.PlayFModEvent("event:/UI/mouseover");
            }

            foreach (var graphic in extraTargetGraphics)
            {
                if (showExtraTargetGraphicsOnlyOnMouseover)
                {
                    graphic.enabled = true;
                }
                graphic.color = colors.selectedColor;
            }

            foreach (var transform in targetsToScaleOnMouseover)
            {
                transform.localScale = new Vector3(scaleOnMouseOver, scaleOnMouseOver, scaleOnMouseOver);
            }

            foreach (var obj in showOnSelect)
            {
                obj.SetActive(true);
            }
        }
	}

	public override void OnDeselect(BaseEventData eventData)
	{
		base.OnDeselect(eventData);
		// Undoes what OnSelect applied, under the same keyboard-control condition.
		if(WanderlustPlatform.keyboardControl)
		{
            foreach (var graphic in extraTargetGraphics)
            {
                graphic.color = colors.normalColor;

                if (showExtraTargetGraphicsOnlyOnMouseover)
                {
                    graphic.enabled = false;
                }
            }

            foreach (var transform in targetsToScaleOnMouseover)
            {
                transform.localScale = new Vector3(1f, 1f, 1f);
            }

            foreach (var obj in showOnSelect)
            {
                obj.SetActive(false);
            }
		}
	}
}

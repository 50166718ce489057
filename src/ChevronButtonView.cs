/*
 * A story button drawn as one of several chevron images; it fades in once the preceding text has
 * finished typing, and when clicked it fades out and advances the game state. Render starts
 * FadeIn. OnClick plays a sound and tells the content manager a choice was selected, and then
 * FadeOut ends by calling ClickChevronButton. Whether the button can be pressed depends on two
 * things: an internal flag that the fades set, and OutOfScreen. Pointer events, plus select events
 * under keyboard control, are registered in Awake to swap the cursor and play the hover sound.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class ChevronButtonView : StoryElementView {
    /// <summary>
    /// Indexed by (int)ChevronType; when the array is empty, the first child Image found in Awake
    /// is used instead.
    /// </summary>
    public UnityEngine.UI.Image[] imageVariants;

    [HideInInspector]
    public UnityEngine.UI.Image mainImage;

    EventTrigger eventTrigger;
    FloatTween alphaTween = new FloatTween();
    bool interactable;
    bool outOfScreen = false;

    int currentImageVariant;

    public Button button { get { return GetComponent<Button>(); } }
    bool Interactable {
        get {
            return interactable;
        }
        set {
            interactable = value;
            UpdateInteractable();
        }
    }
    public bool OutOfScreen {
        get {
            return outOfScreen;
        }
        set {
            outOfScreen = value;
            UpdateInteractable();
        }
    }

    void UpdateInteractable() {
        // The button is live only after a fade-in has finished and while it is on screen; under
        // keyboard control it also takes the selection as soon as it becomes live.
        button.interactable = interactable && !outOfScreen;
        if (button.interactable && WanderlustPlatform.keyboardControl) {
            KeyboardNavigationManager.SetSelectedGameElement(gameObject);
        }
    }

    void OnChangeAlpha(float a) {
        mainImage.color = mainImage.color.setAlpha(a);
    }

    public void Render() {
        StartCoroutine(FadeIn(.5f));
    }

    public void SetChevronType(ChevronType chevronType) {
        // The enum value is used directly as an array index, so a non-empty array needs an entry
        // for each ChevronType value used.
        currentImageVariant = (int)chevronType;
        if (imageVariants.Length > 0) {
            // The current colour, including its alpha, is copied to the new variant so that
            // swapping images does not change the fade state.
            imageVariants[currentImageVariant].color = mainImage.color;
            mainImage.gameObject.SetActive(false);
            mainImage = imageVariants[currentImageVariant];
            mainImage.gameObject.SetActive(true);
            button.targetGraphic = mainImage;

            // The button's height follows the chosen image, and the parent layout is rebuilt right
            // away so siblings move in the same frame.
            layoutElement.preferredHeight = mainImage.rectTransform.GetHeight();
            rectTransform.SetHeight(layoutElement.preferredHeight);
            rectTransform.ForceUpdateRectTransforms();
            if (rectParent)
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectParent);
        }
    }

    protected override void Awake() {
        base.Awake();

        mainImage = imageVariants.Length > 0 ? imageVariants[currentImageVariant] : GetComponentInChildren<UnityEngine.UI.Image>();
        // The button starts fully transparent and stays that way until FadeIn raises the alpha.
        mainImage.color = new Color(1, 1, 1, 0);
        alphaTween.OnChange += OnChangeAlpha;
        eventTrigger = gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener((data) => { OnMouseEnter((PointerEventData)data); });
        eventTrigger.triggers.Add(entry);
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener((data) => { OnMouseExit((PointerEventData)data); });
        eventTrigger.triggers.Add(entry);
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener((data) => { OnMouseDown((PointerEventData)data); });
        eventTrigger.triggers.Add(entry);
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerUp;
        entry.callback.AddListener((data) => { OnMouseUp((PointerEventData)data); });
        eventTrigger.triggers.Add(entry);

        // Keyboard select and deselect reuse the hover handlers with null data; those handlers
        // never read their argument.
        if (WanderlustPlatform.keyboardControl) {
            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.Select;
            entry.callback.AddListener((data) => { OnMouseEnter(null); });
            eventTrigger.triggers.Add(entry);
            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.Deselect;
            entry.callback.AddListener((data) => { OnMouseExit(null); });
            eventTrigger.triggers.Add(entry);
        }

        SetChevronType(ChevronType.Standard);
    }

    public void OnClick() {
        // Clicks are ignored during any fade or before the image is fully opaque, so once FadeOut
        // has started, further clicks do nothing.
        if (alphaTween.tweening || mainImage.color.a < 1)
            return;

        Debug.Log("chevron clicked");
        MonoSingleton<Main>.Instance.AudioPlayer.PlayFModEvent("event:/UI/choice", true);

        MonoSingleton<Main>.Instance.gameState.storyLayout.contentManager.OnChoiceSelected(false);

        StartCoroutine(FadeOut(.5f));
    }

    IEnumerator FadeIn(float fadeTime) {
        Interactable = false;
        mainImage.color = mainImage.color.setAlpha(0);
        // Two end-of-frame waits pass before the content manager is checked.
        var wait = new WaitForEndOfFrame();
        yield return wait;
        yield return wait;

        while (MonoSingleton<Main>.Instance.gameState.storyLayout.contentManager.typingForbidden) {
            yield return wait;
        }

        // If the previous sibling is a ContentView that is still typing, the fade waits for it,
        // unless that view is placed under the header on a new page.
        int siblingIndex = transform.GetSiblingIndex();
        var contentBeforeThis = siblingIndex > 0 ? transform.parent.GetChild(siblingIndex - 1) : null;
        if (contentBeforeThis) {
            var cv = contentBeforeThis.GetComponent<ContentView>();
            if (cv) {
                while (cv.isTyping && !cv.placeUnderHeaderOnNewPage)
                    yield return wait;
            }
        }

        // The tween is advanced by hand, with one Loop call per frame inside this coroutine.
        alphaTween.Tween(mainImage.color.a, 1, fadeTime);
        while (alphaTween.tweening) {
            alphaTween.Loop();
            yield return wait;
        }

        Interactable = true;
    }

    IEnumerator FadeOut(float fadeTime) {
        Interactable = false;
        var wait = new WaitForEndOfFrame();
        alphaTween.Tween(mainImage.color.a, 0, fadeTime);
        while (alphaTween.tweening) {
            alphaTween.Loop();
            yield return wait;
        }

        // The game state is notified only after the fade-out has finished.
        MonoSingleton<Main>.Instance.gameState.ClickChevronButton();
    }

    protected override void Update() {
        base.Update();

        // The submit input acts as a click, but only when the button is fully opaque and
        // interactable.
        if (mainImage.color.a == 1 && button.IsInteractable() && WanderlustInput.SubmitButtonPressed) {
            OnClick();
        }
    }

    void OnMouseEnter(PointerEventData data) {
        if (!button.interactable) {
            return;
        }

        MonoSingleton<Main>.Instance.AudioPlayer.PlayFModEvent("event:/UI/mouseover", true);
        Main.SetCursor(CursorType.button_over);
    }

    void OnMouseExit(PointerEventData data) {
        Main.SetCursor(CursorType.standard);
    }

    void OnMouseDown(PointerEventData eventData) {
        if (!button.interactable) {
            return;
        }

        Main.SetCursor(CursorType.button_pressed);
    }

    void OnMouseUp(PointerEventData eventData) {
        Main.SetCursor(CursorType.standard);
    }
}

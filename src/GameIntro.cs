/*
 * Runs the title screen, shown as a new-game or a continue-story screen. Awake hides the object,
 * so it appears only when Init is called; Init fills in the logo, subtitle, title image and
 * stamps, plays the show animation and enables the continue button 3.5 seconds later. Button
 * handlers take over from there: New Game swaps the bottom buttons for a yes/no panel, Options
 * fades the screen out before showing settings, and Continue hands control to
 * Main.Instance.introState. All fade coroutines drive the same alphaTween and yield on the same
 * cached end-of-frame wait.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class GameIntro : MonoBehaviour {
    public CanvasGroup mainScreenCanvasGroup;
    public GameObject newGameInfo;
    public GameObject continueStoryInfo;
    public TextMeshProUGUI continueStoryText;
    public GameObject newGameButton;
    public GameObject continueButton;
    public GameObject optionsButton;
    public GameObject quitButton;
    public GameObject adButton;
    public CanvasGroup bottomButtons;
    public CanvasGroup yesnoPanel;
    public Image gameLogo;
    public Image image;
    public TextMeshProUGUI attributionText;
    public GameObject newGame_newStoriesInfo;
    public GameObject subtitlePanel;
    public TextMeshProUGUI subtitleText;

    /// <summary>
    /// Collected once in Awake from this object's children, and re-initialised on every Init.
    /// </summary>
    Stamp[] stamps;
    /// <summary>
    /// Filled in by OnNewGameClicked and run by OnYesClicked and OnNoClicked, so those two rely on
    /// New Game having been clicked first.
    /// </summary>
    System.Action yesAction, noAction;
    CanvasGroup continueButtonGroup;
    /// <summary>
    /// Kept from Init so that OnContinueClicked_ knows whether to wipe state and the save before
    /// continuing.
    /// </summary>
    bool IsNewGame;
    /// <summary>
    /// Makes the ad-button coroutine start only on the first Init. Later Inits keep whatever
    /// visibility and text it left.
    /// </summary>
    bool AdButtonInitialized;
    FloatTween alphaTween = new FloatTween();
    WaitForEndOfFrame wait = new WaitForEndOfFrame();

    /// <summary>
    /// The ad button starts hidden until InitializeAdButton decides. The whole object is then
    /// switched off, so it stays invisible until Init plays the "show" animation.
    /// </summary>
    void Awake() {
        stamps = GetComponentsInChildren<Stamp>();
        continueButtonGroup = continueButton.GetComponent<CanvasGroup>();
        adButton.SetActive(false);
        gameObject.SetActive(false);
    }

    public void Init(bool isNewGame) {
        Debug.Log("GameIntro.Init(), newGame=" + isNewGame);

        IsNewGame = isNewGame;
        Main.Instance.playingSpecialStory = SpecialStory.NotPlaying;

        Texture2D logo = InitializerData.Instance.product.mainGameLogo;
        // Builds a new sprite each Init that covers the whole texture, with a centred pivot and
        // 100 pixels per unit.
        gameLogo.sprite = Sprite.Create(logo, new Rect(0f, 0f, logo.width, logo.height), new Vector2(0.5f, 0.5f), 100f);

        // Disabled here and re-enabled by Init_ after 3.5 seconds, so clicks during the show
        // animation do nothing.
        continueButton.GetComponent<Button>().interactable = false;

        // For a new game the continue button itself starts the game through OnContinueClicked_, so
        // the separate New Game button is hidden.
        newGameInfo.SetActive(isNewGame);
        newGameButton.SetActive(!isNewGame);

        if (!AdButtonInitialized) {
            AdButtonInitialized = true;
            StartCoroutine(InitializeAdButton());
        }

        newGame_newStoriesInfo.SetActive(StoryPackChooser.ShouldShowChooser());
        newGame_newStoriesInfo.GetComponent<TextMeshProUGUI>().text = StoryPackChooser.NewStoriesAvailable()
            ? "New stories available"
            : "You have completed all the available stories";

        string newSubtitle = InitializerData.Instance.product.gameSubtitle;
        subtitleText.text = newSubtitle;
        subtitlePanel.GetComponent<Image>().color = InitializerData.Instance.product.gameSubtitleBackgroundColor;
        subtitleText.color = InitializerData.Instance.product.gameSubtitleTextColor;
        // The subtitle panel shows only when the product's subtitle is not the empty string.
        subtitlePanel.SetActive(newSubtitle != "");

        continueStoryInfo.SetActive(!isNewGame);

        // Resets alphas and panel visibility, which a yes/no dialog or options fade from an
        // earlier visit may have left changed.
        mainScreenCanvasGroup.alpha = 1;
        bottomButtons.alpha = 1;
        yesnoPanel.alpha = 0;
        bottomButtons.gameObject.SetActive(true);
        yesnoPanel.gameObject.SetActive(false);
        continueButtonGroup.alpha = 1;
        // A continuing player sees the current story's title image and its name in italics (a
        // rich-text tag). A new game clears pausable audio events and shows the product's main
        // title image instead.
        if (!isNewGame) {
            var story = InitializerData.Instance.GetCurrentStory();
            LoadTitleImage(story.mainTitlePage__Image);
            continueStoryText.text = string.Format("Continue\n<i>{0}</i>", story.Name);
        }
        else {
            Main.Instance.AudioPlayer.ClearPausableEvents();
            LoadTitleImage(InitializerData.Instance.product.stories.mainTitleImage);
        }

        foreach (var s in stamps) {
            s.Init();
        }

        RTAnimator.Animate(gameObject, "show");
        Main.Instance.AudioPlayer.PlayFModEvent("event:/ui/dtpresents_whoosh", true);
        if (WanderlustPlatform.keyboardControl) {
            EventSystem.current.SetSelectedGameObject(continueButton.gameObject);
        }
        StartCoroutine(Init_());
    }

    /// <summary>
    /// Waits for PribeNexServices.GetLink to finish before reading adButtonData. The button appears
    /// only when Show is set, with vertical or horizontal text to match the platform layout.
    /// </summary>
    IEnumerator InitializeAdButton() {
        yield return PribeNexServices.GetLink();

        if (PribeNexServices.adButtonData.Show) {
            adButton.SetActive(true);
            adButton.GetComponentInChildren<TextMeshProUGUI>().text = WanderlustPlatform.vertical
                ? PribeNexServices.adButtonData.vertText
                : PribeNexServices.adButtonData.horizText;
        }
    }

    IEnumerator Init_() {
        yield return new WaitForSeconds(3.5f);

        continueButton.GetComponent<Button>().interactable = true;
    }

    /// <summary>
    /// Loads "&lt;name&gt;.asset" from the ArtTitles group and logs how long it took. If nothing
    /// loads, the previous sprite, attribution and pivot stay as they were.
    /// </summary>
    void LoadTitleImage(string name) {
        Debug.Log("Loading image: " + name);
        float curTime = Time.realtimeSinceStartup;
        var iw = WanderlustAssets.LoadAsset<ImageWrapper>(ResourceGroup.ArtTitles, name + ".asset", true);
        Debug.Log("Image loaded in " + (Time.realtimeSinceStartup - curTime) + " sec. -- " + (iw == null ? "no" : "yes"));
        if (iw != null) {
            LoadTitleImage(iw);
        }
    }

    /// <summary>
    /// Moves the pivot to choose which part of the image stays in view. Offsets are in thousandths,
    /// so verticalLayoutXOffset 100 gives pivot x 0.6, with the image resting on its bottom edge.
    /// Wide non-tablet screens (aspectFraction of 1 or more) keep whatever pivot was set before.
    /// </summary>
    internal void LoadTitleImage(ImageWrapper iw) {
        image.sprite = iw.Sprite;
        attributionText.text = GameState.GetAttributionString(iw.Attribution, false);

        float aspectFraction = Main.Instance.gameState.aspectFraction;
        RectTransform rt = image.rectTransform;
        if (WanderlustPlatform.vertical) {
            rt.pivot = new Vector2(0.5f + iw.verticalLayoutXOffset / 1000f, 0f);
        }
        else if (WanderlustPlatform.tablet) {
            Debug.Log("[title] using customOffsetOnTablet");
            rt.pivot = new Vector2(0.5f + iw.customOffsetOnTablet / 1000f, 0f);
        }
        else if (aspectFraction < 1) {
            rt.pivot = new Vector2(iw.imageCenter, 0);
        }
        image.material.SetColor("_ColorDark", InitializerData.Instance.product.titleImageBackgroundColor);
    }

    /// <summary>
    /// 0.98 matches the starting value of the fade in ShowYesNoPanel. Yes restarts through
    /// Main.Instance.Restart(true); No fades back to the normal buttons.
    /// </summary>
    public void OnNewGameClicked() {
        bottomButtons.alpha = .98f;
        yesAction = delegate {
            Debug.Log("New game...");
            Main.Instance.Restart(true);
        };
        noAction = delegate {
            StartCoroutine(HideYesNoPanel());
        };
        StartCoroutine(ShowYesNoPanel());
    }

    /// <summary>
    /// Runs in two phases of 0.5 seconds each: the bottom buttons and continue group fade from 0.98
    /// to 0 and are switched off, then the yes/no panel fades in from 0 to 1. On the frame a tween
    /// finishes, the ternary writes the exact end value instead of the last partial one.
    /// </summary>
    IEnumerator ShowYesNoPanel() {
        Debug.Log("ShowYesNoPanel 0");
        alphaTween.Tween(.98f, 0, .5f);
        while (alphaTween.tweening) {
            alphaTween.Loop();
            continueButtonGroup.alpha = bottomButtons.alpha = alphaTween.tweening
                ? alphaTween.currentValue
                : 0;
            yield return wait;
        }
        Debug.Log("ShowYesNoPanel 1");
        bottomButtons.alpha = 0;
        bottomButtons.gameObject.SetActive(false);
        yesnoPanel.alpha = 0;
        yesnoPanel.gameObject.SetActive(true);
        alphaTween.Tween(0f, 1f, 0.5f);
        while (alphaTween.tweening) {
            alphaTween.Loop();
            yesnoPanel.alpha = alphaTween.tweening
                ? alphaTween.currentValue
                : 1;
            yield return wait;
        }
        Debug.Log("ShowYesNoPanel 2");
        yesnoPanel.alpha = 1;
        if (WanderlustPlatform.keyboardControl) {
            EventSystem.current.SetSelectedGameObject(yesnoPanel.GetComponentInChildren<Button>().gameObject);
        }
    }

    /// <summary>
    /// Mirrors ShowYesNoPanel: the panel fades out and is switched off, the bottom buttons and
    /// continue group fade back to 1, and keyboard focus returns to the continue button.
    /// </summary>
    IEnumerator HideYesNoPanel() {
        Debug.Log("HideYesNoPanel 0");
        alphaTween.Tween(1, 0, 0.5f);
        while (alphaTween.tweening) {
            alphaTween.Loop();
            yesnoPanel.alpha = alphaTween.tweening
                ? alphaTween.currentValue
                : 0;
            yield return wait;
        }
        Debug.Log("HideYesNoPanel 1");
        yesnoPanel.alpha = 0;
        yesnoPanel.gameObject.SetActive(false);
        bottomButtons.alpha = 0;
        bottomButtons.gameObject.SetActive(true);

        alphaTween.Tween(0f, 1f, 0.5f);
        while (alphaTween.tweening) {
            alphaTween.Loop();
            continueButtonGroup.alpha = bottomButtons.alpha = alphaTween.tweening
                ? alphaTween.currentValue
                : 1;
            yield return wait;
        }
        bottomButtons.alpha = 1;
        Debug.Log("HideYesNoPanel 2");

        if (WanderlustPlatform.keyboardControl) {
            EventSystem.current.SetSelectedGameObject(continueButton.gameObject);
        }
    }

    public void OnOptionsClicked() {
        StartCoroutine(OnOptionsClicked_(1, 0, 0.5f));
    }

    /// <summary>
    /// Fades the whole main screen (1 to 0 over 0.5 seconds when called by OnOptionsClicked) and
    /// only then opens the settings view. BackFromOptions_ runs the reverse fade.
    /// </summary>
    IEnumerator OnOptionsClicked_(float from, float to, float time) {
        Debug.Log("OnOptionsClicked_ 0");
        alphaTween.Tween(from, to, time);
        while (alphaTween.tweening) {
            alphaTween.Loop();
            mainScreenCanvasGroup.alpha = alphaTween.tweening
                ? alphaTween.currentValue
                : to;
            yield return wait;
        }
        mainScreenCanvasGroup.alpha = to;
        Main.Instance.gameState.settingsView.Show(false);
        Debug.Log("OnOptionsClicked_ 1");
    }

    public void OnCreditsClicked() {
        Main.Instance.playingSpecialStory = SpecialStory.Credits;
        Main.Instance.introState.Continue();
    }

    /// <summary>
    /// Only the StartsStory and OpensStore choices do anything. Any other adButtonFunction value
    /// leaves the click without effect.
    /// </summary>
    public void OnAdClicked() {
        if (InitializerData.Instance.product.adButtonFunction == WanderlustProductDefinition.AdButtonFunction.StartsStory) {
            Main.Instance.playingSpecialStory = SpecialStory.Ad;
            Main.Instance.introState.Continue();
        }
        else if (InitializerData.Instance.product.adButtonFunction == WanderlustProductDefinition.AdButtonFunction.OpensStore) {
            Application.OpenURL(PribeNexServices.adButtonData.Link);
        }
    }

    public void OnQuitClicked() {
        Main.Instance.Quit();
    }

    /// <summary>
    /// Blocks repeated clicks from starting a second coroutine while the first one waits for the
    /// save deletion or the story pack chooser.
    /// </summary>
    bool playingOnContinue;
    public void OnContinueClicked() {
        if (playingOnContinue) {
            return;
        }
        playingOnContinue = true;
        StartCoroutine(OnContinueClicked_());
    }

    /// <summary>
    /// For a new game, the current state, global state and stamps are cleared, then the coroutine
    /// waits for the save to be destroyed and for the chooser to close. Only then does introState
    /// continue, so it never starts on leftover data.
    /// </summary>
    IEnumerator OnContinueClicked_() {
        if (IsNewGame) {
            Main.Instance.gameState.Clear();
            Main.Instance.gameState.ClearGlobalState();
            Main.Instance.gameState.ClearStamps();

            yield return StartCoroutine(Main.Instance.DestroySave());
            yield return StoryPackChooser.Show();
        }

        Main.Instance.playingSpecialStory = SpecialStory.NotPlaying;
        Main.Instance.introState.Continue();
        playingOnContinue = false;
    }

    public void BackFromOptions() {
        StartCoroutine(BackFromOptions_(0, 1, 0.5f));
    }

    /// <summary>
    /// Fades the main screen back in (0 to 1 over 0.5 seconds) and returns keyboard focus to the
    /// Options button.
    /// </summary>
    IEnumerator BackFromOptions_(float from, float to, float time) {
        Debug.Log("BackFromOptions_ 0");
        alphaTween.Tween(from, to, time);
        while (alphaTween.tweening) {
            alphaTween.Loop();
            mainScreenCanvasGroup.alpha = alphaTween.tweening
                ? alphaTween.currentValue
                : to;
            yield return wait;
        }
        mainScreenCanvasGroup.alpha = to;
        Debug.Log("BackFromOptions_ 1");

        if (WanderlustPlatform.keyboardControl) {
            EventSystem.current.SetSelectedGameObject(optionsButton.gameObject);
        }
    }

    public void OnYesClicked() {
        yesAction();
    }

    public void OnNoClicked() {
        noAction();
    }
}

/*
 * Runs the startup state, from publisher logos to the main menu. Enter shows the logo groups, with
 * a separate Switch splash first, and starts Enter_. Enter_ loads the initial FMOD banks, plays
 * the logo music, runs InitGame_ and swaps in the title art bundle. InitGame_ waits for
 * authentication and settings, picks the story and loads or discards the save according to the
 * editor debug mode, and may hand control straight on through OnCompleteIntro.
 * InitGame_resultContinueIntro carries that decision back, and Enter_ then either stops or fades
 * the logos out and opens the menu. Continue stops music and ambience, fades out, hides the menu
 * and calls Complete.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using EasyMobile;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using TMPro;
using UnityEngine.EventSystems;

public class IntroState : MainState
{
    /// <summary>
    /// Kinds of question ShowQuestionPanel can pose; its text and result handling branch on this.
    /// </summary>
    enum Question
    {
        AnalyticsConsentRequest
    }

    public GameIntro intro;
    public CanvasGroup introGroup;
    public CanvasGroup logosGroup;
    public CanvasGroup logosGroup_Switch;
    public Image logo_Switch;

    /// <summary>
    /// Read from the serializer in InitGame_ and forced false when a debug mode deletes the save;
    /// Enter_ passes its negation to intro.Init.
    /// </summary>
    public bool SaveExists { get; private set; }
    /// <summary>
    /// Set to "credits" to make the next Enter open the credits directly; it is cleared so the jump
    /// happens once.
    /// </summary>
    [HideInInspector]
    public string skipToScreen;

    /// <summary>
    /// Set by InitGame_ and read by Enter_ after it waits for InitGame_; false means startup has
    /// already been handed on and the menu must not appear.
    /// </summary>
    private bool InitGame_resultContinueIntro = true;
    private IEnumerator ShowQuestionPanel(Question question)
    {
        // With no TextMeshProUGUI child the panel keeps whatever text it had.
        var text = Main.Instance.questionPanel.GetComponentInChildren<TMPro.TextMeshProUGUI>();

        if (text && question == Question.AnalyticsConsentRequest)
        {
            text.text = Analytics.Instance.ConsentText;
        }
        // The tween drives the panel alpha one step per frame, and alpha is pinned to 1 afterwards
        // in case the last step stopped short.
        var tween = new FloatTween(0, 1, 1);
        while (tween.tweening)
        {
            Main.Instance.questionPanel.alpha = tween.currentValue;
            tween.Loop();
            yield return null;
        }
        Main.Instance.questionPanel.alpha = 1;

        bool button1Clicked = false;
        bool button2Clicked = false;

        // On keyboard platforms the first button is preselected so the question can be answered
        // without a pointer.
        if (WanderlustPlatform.keyboardControl)
        {
            EventSystem.current.SetSelectedGameObject(Main.Instance.questionButton1.gameObject);
        }

        // The lambdas set the local flags, which the loop below polls once per frame.
        Main.Instance.questionButton1.onClick.AddListener(() => { button1Clicked = true; });
        Main.Instance.questionButton2.onClick.AddListener(() => { button2Clicked = true; });

        var wof = new WaitForEndOfFrame();

        while (!button1Clicked && !button2Clicked)
            yield return wof;

        // RemoveAllListeners clears every listener on these shared buttons, so a later question
        // starts with no handlers from this one.
        Main.Instance.questionButton1.onClick.RemoveAllListeners();
        Main.Instance.questionButton2.onClick.RemoveAllListeners();

        tween.Tween(1, 0, 0.5f);
        while (tween.tweening)
        {
            Main.Instance.questionPanel.alpha = tween.currentValue;
            tween.Loop();
            yield return null;
        }
        Main.Instance.questionPanel.alpha = 0;
        if (question == Question.AnalyticsConsentRequest)
        {
            // The first button grants analytics consent and the second denies it.
            Settings.Instance.consentGiven_Analytics = button1Clicked ? ConsentStatus.Granted : ConsentStatus.Denied;
        }
    }

    private void Update()
    {
    }

    public override void Enter()
    {
        LoadingLogger.AddMessage("Starting logos...");
        FadePanel.Instance.Show(false);

        // This path returns before base.Enter and Enter_, so logos, bank loading and InitGame_ are
        // all skipped.
        if (skipToScreen == "credits")
        {
            skipToScreen = null;
            intro.OnCreditsClicked();
            return;
        }

        introGroup.gameObject.SetActive(false);
        introGroup.alpha = 0;

        // On Switch the publisher splash from the product definition goes in a separate group, and
        // Enter_ swaps to the regular logos later.
        if (WanderlustPlatform.currentPlatform == Platform.Switch)
        {
            var product = InitializerData.Instance.product;
            logo_Switch.sprite = product.PublisherSplashScreen;

            logosGroup.gameObject.SetActive(false);
            logosGroup_Switch.gameObject.SetActive(true);
            logosGroup_Switch.alpha = 1;
        }
        else
        {
            logosGroup.gameObject.SetActive(true);
            logosGroup.alpha = 1;
        }
        base.Enter();

        FadePanel.Instance.Show(false);
        FadePanel.Instance.FadeOut(false);

        LoadingLogger.AddMessage("Logos started.");

        StartCoroutine(Enter_());
    }
    IEnumerator Enter_()
    {
        var wait = new WaitForEndOfFrame();

        // show splash logos in switch
        if (WanderlustPlatform.currentPlatform == Platform.Switch)
        {
            // Waits for the current fade, holds the splash for 2 real-time seconds, fades in,
            // swaps to the regular logos, then fades out again.
            if (Main.Instance.showMainLogos) {
                yield return new WaitWhile(() => { return FadePanel.Instance.IsFading; });
                yield return new WaitForSecondsRealtime(2f);
                FadePanel.Instance.FadeIn(false);
                yield return new WaitWhile(() => { return FadePanel.Instance.IsFading; });

                logosGroup_Switch.gameObject.SetActive(false);
                logosGroup.gameObject.SetActive(true);
                logosGroup.alpha = 1;
                FadePanel.Instance.FadeOut(false);
            }
        }

        // init FMOD
        var product = InitializerData.Instance.product;
        // Each bank loads on its own; a BankLoadException is logged and the remaining banks still
        // load, then WaitForAllLoads blocks until the loads finish.
        foreach (var bankName in product.InitialBanks)
        {
            try {
                FMODUnity.RuntimeManager.LoadBank(bankName);
            } catch (FMODUnity.BankLoadException e) {
                Debug.LogException(e);
            }
        }
        FMODUnity.RuntimeManager.WaitForAllLoads();

        // play startup music
        if (Main.Instance.showMainLogos)
        {
            Main.Instance.AudioPlayer.PlayFModEvent(product.companyLogo);
        }

        // start the game and its capabilities
        yield return StartCoroutine(InitGame_());

        yield return WanderlustAssets.ChangeBundle(ResourceGroup.ArtTitles, WanderlustAssets.Instance.def.titlesBundle);

        // False only in the debug modes that already called OnCompleteIntro; the logos are hidden
        // and the menu is never set up.
        if (!InitGame_resultContinueIntro)
        {
            logosGroup.gameObject.SetActive(false);
            logosGroup.alpha = 0;

            if (logosGroup_Switch != null) {
                logosGroup_Switch.gameObject.SetActive(false);
                logosGroup_Switch.alpha = 0;
            }
            yield break;
        }

        Debug.Log("[intro] hiding logos");

        // wait for the logos music to end
        yield return Main.Instance.AudioPlayer.WaitUntilMusicEnds(product.companyLogo, 0f, 3f, 7f);

        // fade out logos
        if (Main.Instance.showMainLogos)
        {
            FadePanel.Instance.FadeIn(false);

            // Fades the progress display from 1 to 0 using unscaled time, so it is unaffected by
            // Time.timeScale, and then forces it to 0.
            var ft = new FloatTween(1f, 0f, 1f);
            while (ft.tweening)
            {
                float v = ft.Loop(Time.unscaledDeltaTime);
                Main.Instance.HideProgress(v);
                yield return wait;
            }
            Main.Instance.HideProgress(0);

            while (FadePanel.Instance.IsFading)
                yield return wait;
        }
        else
        {
            FadePanel.Instance.Show(false);
        }

        // hide logos and startup elements
        logosGroup.gameObject.SetActive(false);
        if (logosGroup_Switch)
        {
            logosGroup_Switch.gameObject.SetActive(false);
        }

        LoadingLogger.AddMessage("Logos over.");
        Debug.Log("Logos over.");

        Debug.Log("[intro] consent status: " + Settings.Instance.consentGiven_Analytics);
        // An unknown consent is resolved without asking: granted where the platform supports
        // analytics, denied otherwise.
        if (Settings.Instance.consentGiven_Analytics == ConsentStatus.Unknown)
        {
            Settings.Instance.consentGiven_Analytics = WanderlustPlatform.supportsAnalytics ? ConsentStatus.Granted : ConsentStatus.Denied;
        }
        Debug.Log("[intro] consent established, moving to main menu");

        introGroup.gameObject.SetActive(true);
        introGroup.alpha = 1;
        introGroup.interactable = true;
        introGroup.blocksRaycasts = true;

        // load save game info
        if (WanderlustPlatform.supportCloudSave)
        {
            yield return StartCoroutine(PlayerSaveManager.OpenCloudSave(product.defaultSaveName));
        }

        // true tells the menu there is no save to continue from.
        intro.Init(!SaveExists);
        yield return new WaitForSecondsRealtime(0.01f);

        FadePanel.Instance.FadeOut(true);
        Main.Instance.AudioPlayer.PlayFModEvent(product.startScreenAmbience);

        LoadingLogger.AddMessage("Main menu active.");
        Main.Instance.AudioPlayer.PlayFModEvent(product.startScreenMusic);
    }

    IEnumerator InitGame_()
    {
        Debug.Log("[intro] Waiting for authentication and settings...");
        // Polls once per frame until authentication is done and settings have loaded.
        while (Main.IsAuthenticating || !Settings.Instance.SettingsLoaded)
            yield return null;

        Debug.Log("[intro] ...done");
        // Reset on every run so an earlier false result does not carry over.
        InitGame_resultContinueIntro = true;

        // Open cloud save
        if (WanderlustPlatform.supportCloudSave)
        {
            Debug.Log("[intro] opening cloud save...");
            yield return StartCoroutine(PlayerSaveManager.OpenCloudSave(InitializerData.Instance.product.defaultSaveName));
            Debug.Log("[intro] ...done");
        }

        // Check whether save exists
        var serializer = Main.Instance.serializer;
        SaveExists = (serializer.SaveExists);

        // if we requested to ignore the save, remove it first!
        if (WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.SimulateBuildIgnoringSave || WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.PlaySelectedStoryIgnoringSave)
        {
            yield return StartCoroutine(Main.Instance.DestroySave());
            SaveExists = false;
        }

        // this code is executed when the game starts from scratch
        if (SaveExists == false)
        {
            // In SimulateBuild modes a fresh start plays the initial story; with a blank
            // initialStoryId, SetDefaultStoryPack first takes pack and story from the first pack.
            if (WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.SimulateBuild || WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.SimulateBuildIgnoringSave)
            {
                // set main story to the initial story
                InitializerData.Instance.SetDefaultStoryPack(); // also set initialStoryId when opening a package
                InitializerData.Instance.chosenStoryId = InitializerData.Instance.initialStoryId;
                Debug.Log("Setting main story to " + InitializerData.Instance.chosenStoryId);
            }
        }

        if (SaveExists == false)
        {
            // This mode starts with the story chosen in the editor instead of the pack's initial
            // story.
            if (WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.SimulateBuildButUseSelectedStoryAsMain)
            {
                // set main story to the scene selected in the Editor
                Debug.Log("Setting main story to " + Main.Instance.editorChosenStoryId);
                InitializerData.Instance.chosenStoryId = Main.Instance.editorChosenStoryId;
            }
        }

        Debug.Log("[intro] loading save game");

        if (SaveExists)
        {
            // The save is loaded only in these three modes; other modes keep the story chosen
            // above.
            if (WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.SimulateBuild || WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.SimulateBuildButUseSelectedStoryAsMain || WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.ContinueFromSave)
            {
                yield return StartCoroutine(Main.Instance.LoadGame(LoadingPhase.main));
            }
        }

        Debug.Log("[intro] ...done");

        // Runs after any save load, so completedStories reflects the saved progress.
        FixTags();

        // Try to award old achievements
        Achievements.FixAchievements();

        // These modes skip the menu and go straight on; the false flag stops Enter_ from showing
        // the menu.
        if (WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.PlaySelectedStoryIgnoringSave || WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.ContinueFromSave)
        {
            Main.Instance.OnCompleteIntro();
            InitGame_resultContinueIntro = false;
        }
        Debug.Log("[intro] game startup type chosen");
    }

    private void FixTags()
    {
        // Completing "short_rapanui" adds the "rapanui-completed" special tag to Settings.
        if (InitializerData.Instance.completedStories.Contains("short_rapanui"))
            Settings.Instance.AddSpecialTag("rapanui-completed");
    }

    public override void Exit()
    {
        // Input is turned off before the base state exits so the menu cannot take clicks while
        // leaving.
        introGroup.interactable = false;
        introGroup.blocksRaycasts = false;
        base.Exit();
    }

    public void Continue()
    {
        Debug.Log("IntroState::Continue");
        // Input is turned off at once so further clicks cannot start a second Continue_ coroutine.
        introGroup.interactable = false;
        introGroup.blocksRaycasts = false;
        StartCoroutine(Continue_());
    }
    IEnumerator Continue_()
    {
        Main.Instance.AudioPlayer.PlayFModEvent("event:/music/stop");
        Main.Instance.AudioPlayer.PlayFModEvent("event:/ambience/stop");

        var wait = new WaitForEndOfFrame();
        FadePanel.Instance.FadeIn(true);

        while (FadePanel.Instance.IsFading)
        {
            yield return wait;
        }
        introGroup.gameObject.SetActive(false);
        // Complete runs only after the fade has finished and the music has stopped.
        yield return Main.Instance.AudioPlayer.WaitUntilMusicEnds("event:/music", 0f, 3f, 0f);
        Complete();
    }
}

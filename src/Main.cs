/*
 * Runs the game's top-level flow and owns its audio. Awake (through the singleton base) calls
 * Init, which logs device details, sets up platform, cloud saves, input, cursor and culture, and
 * wires the completion events of the four states. It then waits for platform sign-in, or a
 * one-second timeout, before Init_2 clears IsAuthenticating. Start enters the intro state, and
 * each completion handler moves to the next state through ChangeState: intro, story chooser, game,
 * end, and then either the chooser again or a restart. Saving and loading share one Serialize
 * coroutine. The nested Audio class turns comma-separated FMOD command strings into event
 * instances and parameter changes, and writes the playing events into the save.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Text;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using System.Linq;
using static FMOD.Studio.Bus;
using System.Threading;
using System.Globalization;

public class Main : MonoSingleton<Main>
{
    [HideInInspector]
    public MainState currentState;

    /// <summary>
    /// Backing field; the setter below returns early when the value is unchanged, so repeated
    /// assignments neither log nor replay the pause snapshot.
    /// </summary>
    bool _paused = false;
    public bool paused {
      get {
        return _paused;
      }
      set {
        if (_paused == value)
          return;

        Debug.Log("Main.Instance.paused := " + value);
        _paused = value;
        // A time scale of 0 freezes scaled time, which is why the loading overlay and music waits
        // below measure with unscaled time.
        Time.timeScale = _paused ? 0 : 1;
        if (paused) {
          gameState.settingsButton.Hide();
          gameState.settingsView.Show(true);
          AudioPlayer.PlayFModEvent("snapshot:/pause", true);
        } else {
          gameState.settingsButton.Show();
          gameState.settingsView.Hide();
          // The ",stop" suffix makes PlayFModEvent split this into event id "snapshot:/pause" and
          // parameter "stop", which stops the instance started above.
          AudioPlayer.PlayFModEvent("snapshot:/pause,stop", true);
        }
      }
    }

    /// <summary>
    /// Its coroutines are started on Main.Instance, so they run on this component.
    /// </summary>
    public Audio AudioPlayer = new Audio();
    [HideInInspector]
    public FloatTween loadingProgressTween = new FloatTween();

    [Header("Others")]
    public GameIntro gameIntroView;

    public IntroState introState;
    public GameState gameState;
    public EndState endState;
    public StoryChooserState storyChooserState;
   
    [HeaderAttribute("UI")]    
    public CanvasGroup loadingProgress;
    public Image loadingProgressBar;
    public RectTransform loadingProgressRotator;
    public SpriteRenderer loadingProgressRotatingGlobe;
    public Text[] versionNumber;
    public CanvasGroup retryPanel;
    public Button retryButton;
    public CanvasGroup questionPanel;
    public Button questionButton1;
    public Button questionButton2;

    [HideInInspector]
    public SpecialStory playingSpecialStory = SpecialStory.NotPlaying;
    /// <summary>
    /// True after Init and set to false by Restart_, so only the first pass through the intro
    /// follows Init with it set.
    /// </summary>
    public bool showMainLogos { get; private set;}

    /// <summary>
    /// A second Init only logs an error and then runs every step again.
    /// </summary>
    public static bool InitCalled = false;
    /// <summary>
    /// Stays true from the start of Init until Init_2 runs, either after a sign-in callback or
    /// after the timeout.
    /// </summary>
    public static bool IsAuthenticating { get; private set; } = true;
    public override void Init()
    {
        Debug.Log("Main.Init()");
        if (InitCalled)
        {
            Debug.LogError("Main.Init() called twice");
        }
        InitCalled = true;
        IsAuthenticating = true;

        Debug.Log("Platform: " + WanderlustPlatform.currentPlatform);
        Debug.Log("Development build: " + Debug.isDebugBuild);
        Debug.LogFormat(
            "Version: {0} ({1} {2})",
            Application.version, "1.1 (R3/20.03.27/14:10)", StorePlatform.GOG.ToString()
        );
        Debug.Log(string.Format(
            "Device: {0}, {1}, {2}",
            SystemInfo.deviceName, 
            SystemInfo.deviceModel, 
            SystemInfo.deviceType
        ));
        Debug.Log(string.Format(
          "Device memory: {0}, {1}", 
          SystemInfo.systemMemorySize, 
          SystemInfo.graphicsMemorySize
        )); 

        WanderlustPlatform.InitializePlatform();
        PlayerSaveManager.InitCloud();
        // SetCursor returns without effect while Prefabs has no instance; Start sets the cursor
        // again directly.
        SetCursor(CursorType.standard);
        WanderlustInput.SetupInput();

        foreach (Text txt in versionNumber) {
            txt.text = string.Format("ver. {0}", Application.isEditor ? "EDITOR" : "1.1 (R3/20.03.27/14:10)");
        }

        // Invariant culture makes the float.Parse and int.Parse calls in Audio, and the numbers
        // written into save strings, use a dot as decimal separator on every device locale.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        showMainLogos = true;
        introState.OnComplete += OnCompleteIntro;
        gameState.OnComplete += OnCompleteGame;
        endState.OnComplete += OnCompleteEndState;
        storyChooserState.OnComplete += OnCompleteStoryChooser;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

        var system = FMODUnity.RuntimeManager.StudioSystem;

        FMOD.Studio.CPU_USAGE usage = new FMOD.Studio.CPU_USAGE();
        system.getCPUUsage(out usage);

        Debug.Log("[init] init services");
        // Each sign-in branch arms an INIT_TIMEOUT fallback with Invoke, so Init_2 still runs if
        // no callback arrives; a callback and the timeout can both reach Init_2.
        if (WanderlustPlatform.UsesLib(SupportLib.GameKit)) {
          Invoke("Init_2", INIT_TIMEOUT);
          // Clearing the event lists first drops handlers added by earlier subscriptions, so only
          // the three handlers added here respond to this sign-in attempt.
          Prime31.GameCenterManager.clear_playerAuthenticatedEvent();
          Prime31.GameCenterManager.clear_playerFailedToAuthenticateEvent();
          Prime31.GameCenterManager.clear_gameCenterDisabledEvent();
          Prime31.GameCenterManager.playerAuthenticatedEvent += () => {
              Debug.Log("[gamekit] player authenticated");
              Init_2();
          };
          Prime31.GameCenterManager.playerFailedToAuthenticateEvent += (string error) => {
              Debug.Log("[gamekit] player failed to authenticate, error: " + error);
              Init_2();
          }; 
          Prime31.GameCenterManager.gameCenterDisabledEvent += () => {
              Debug.Log("[gamekit] player failed to authenticate, game center disabled");
              Init_2();
          }; 
          Prime31.GameCenterBinding.authenticateLocalPlayer();
        } else if (WanderlustPlatform.UsesLib(SupportLib.EasyMobile)) {
          try {
                  EasyMobile.RuntimeManager.Init();
                  Invoke("Init_2", INIT_TIMEOUT);
                  EasyMobile.GameServices.UserLoginFailed += Init_2;
                  EasyMobile.GameServices.UserLoginSucceeded += Init_2;
                  EasyMobile.GameServices.ManagedInit();
          } catch (Exception e) {
                  Debug.LogError("Exception while initializing EasyMobile: " + e);
                  Init_2();
          }
        } else {
          // Platforms without a sign-in library finish initialization immediately.
          Init_2();
        }
    }

    /// <summary>
    /// Seconds before Init_2 runs if no sign-in callback has fired.
    /// </summary>
    const float INIT_TIMEOUT = 1f;
    /// <summary>
    /// realtimeSinceStartup of the last save that went through; SaveGame compares against it to
    /// throttle saves on Platform.Switch.
    /// </summary>
    float lastSaveTime;

    /// <summary>
    /// Ends the sign-in phase; CancelInvoke comes first so the timeout does not call Init_2 again
    /// after a callback already has.
    /// </summary>
    void Init_2() {
      CancelInvoke("Init_2");
      if (WanderlustPlatform.UsesLib(SupportLib.EasyMobile)) {
        Debug.Log("[easymobile] services initialized: " + EasyMobile.RuntimeManager.IsInitialized());
        Debug.Log("[easymobile] game services initialized: " + EasyMobile.GameServices.IsInitialized());
        Debug.Log("[easymobile] cloud saves enabled: " + EasyMobile.EM_Settings.GameServices.IsSavedGamesEnabled);
      }
      if (WanderlustPlatform.UsesLib(SupportLib.GameKit)) {
        Debug.Log("[gamekit] services initialized: " + Prime31.GameCenterBinding.isPlayerAuthenticated());
      }
      IsAuthenticating = false;
    }

    /// <summary>
    /// Chooses the cursor texture and its hot spot (the pixel that counts as the pointer tip) for
    /// each cursor type.
    /// </summary>
    public static void SetCursor(CursorType type) {
      if (!Prefabs.isInitialized || Prefabs.Instance == null)
        return;

      // Under keyboard control the system default cursor is restored with a null texture, whatever
      // type was asked for.
      if (WanderlustPlatform.keyboardControl) {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        return;
      }
            
      var cursorMode = CursorMode.Auto;
      Texture2D cursorTex = null;
      var hotSpot = Vector2.zero;
      // A type with no case here leaves the texture null and the hot spot zero, which also gives
      // the default cursor.
      switch (type) {
        case CursorType.standard:
          hotSpot = new Vector2(5, 2);
          cursorTex = Prefabs.Instance.cursor;
          break;
        case CursorType.button_over:
          hotSpot = new Vector2(8, 3);
          cursorTex = Prefabs.Instance.cursorButtonOver;
          break;
        case CursorType.button_pressed:
          hotSpot = new Vector2(9, 4);
          cursorTex = Prefabs.Instance.cursorButtonPressed;
          break;
      }
      Cursor.SetCursor(cursorTex, hotSpot, cursorMode);
    }
    
    
    /// <summary>
    /// Captures the chosen story id so Restart_ can restore it in the debug editor modes, and
    /// creates the serializer that all save and load calls need.
    /// </summary>
    void Start() {
        editorChosenStoryId = InitializerData.Instance.chosenStoryId;
        serializer = new Serializer();
        Cursor.SetCursor(Prefabs.Instance.cursor, new Vector2(0, 1), CursorMode.Auto);
        // currentState is still null here, so ChangeState only enters the intro state.
        ChangeState(introState);
    }
    
    internal void ShowInteractivityInfo() {
      // Under keyboard control the interactivity hint is never shown.
      if (WanderlustPlatform.keyboardControl)
        return;

      RTAnimator.Animate(gameState.storyLayout.interactivityInfo, "show");      
    }

    internal string editorChosenStoryId = "";

    internal void OnCompleteIntro()
    {
        // Set before ChangeState because ChangeState calls Enter immediately.
        storyChooserState.autoMode = true;
        ChangeState(storyChooserState);
    }

    void OnCompleteGame()
    {
        // Game state is cleared before the end state is entered.
        gameState.Clear();
        ChangeState(endState);
    }

    void OnCompleteEndState()
    {
        // After a single story the player returns to the chooser; otherwise the game restarts
        // without deleting the save.
        if (endState.singleStoryEnded)
            ChangeState(storyChooserState);
        else
        {
            Restart(false);
        }
    }

    void OnCompleteStoryChooser() {
        ChangeState(gameState);
    }

    /// <summary>
    /// Exits the old state before entering the new one. Passing the current state again calls Exit
    /// and then Enter on that same object.
    /// </summary>
    void ChangeState(MainState state)
    {
        if (currentState != null)
            currentState.Exit();
        currentState = state;
        currentState.Enter();
    }

    /// <summary>
    /// Stops intro coroutines and clears game state synchronously; the rest runs as a coroutine
    /// because deleting the save can take several frames.
    /// </summary>
    public void Restart(bool resetGame)
    {
        introState.StopAllCoroutines();
        gameState.Clear();
        StartCoroutine(Restart_(resetGame));
    }

    /// <summary>
    /// With resetGame the save is deleted before global state and stamps are cleared. Unpausing
    /// restores a time scale of 1 before the intro starts.
    /// </summary>
    IEnumerator Restart_(bool resetGame) {
        if (resetGame) {
          yield return StartCoroutine(Instance.DestroySave());
          gameState.ClearGlobalState();
          gameState.ClearStamps();
        }

        paused = false;
        // In these two debug editor modes the story chosen at Start wins, whether or not the game
        // was reset.
        if (WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.SimulateBuildButUseSelectedStoryAsMain
            || WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.PlaySelectedStoryIgnoringSave) {
            InitializerData.Instance.SetDefaultStoryPack();
            InitializerData.Instance.chosenStoryId = editorChosenStoryId;
        } else {
          // Outside those modes only a reset returns to the initial story; a plain restart keeps
          // the current chosenStoryId.
          if (resetGame) {
              InitializerData.Instance.SetDefaultStoryPack();
              Debug.Log("chosenStoryId set to " + InitializerData.Instance.initialStoryId);
              InitializerData.Instance.chosenStoryId = InitializerData.Instance.initialStoryId;
          }
        }

        showMainLogos = false;
        ChangeState(introState);
    }

    void OnDestroy()
    {
    }

    public void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Created in Start, so saving and loading need Start to have run first.
    /// </summary>
    public Serializer serializer { get; private set; }

    /// <summary>
    /// An empty name means the product's default save name.
    /// </summary>
    public void SaveGame(string name = "") {
      if (Main.Instance.playingSpecialStory != SpecialStory.NotPlaying)
        return;

      if (Main.Instance.gameState.forbidSaving)
        return;

        if (name == "") {
          name = InitializerData.Instance.product.defaultSaveName;
        }

        // On Platform.Switch a default-name save within 2 seconds of the last accepted one is
        // dropped. Example: last save at 10.0 s, a new one at 11.5 s gives 1.5 < 2 and is
        // cancelled, while one at 12.1 s goes ahead.
        if (WanderlustPlatform.currentPlatform == Platform.Switch && name.StartsWith(InitializerData.Instance.product.defaultSaveName) && Time.realtimeSinceStartup - lastSaveTime < 2) {
          Debug.Log("[save] Save cancelled because it was too frequent");
          return;
        }
        float now = Time.realtimeSinceStartup;

          // Updated only for saves that pass the throttle, so dropped saves do not extend the
          // 2-second window.
          lastSaveTime = now;

        Debug.Log("[save] Saving game... " + now);

        serializer.BeginSave(name);

        // Serialize is driven through RunCoroutineWithoutYields here, unlike LoadGame, which runs
        // it with StartCoroutine.
        Serialize(serializer).RunCoroutineWithoutYields();

        serializer.EndSave();

        // Seconds converted to milliseconds for the log.
        float duration = 1000 * (Time.realtimeSinceStartup - now);
        Debug.LogFormat("[save] ...took {0:N2} ms.", duration);
      }



    /// <summary>
    /// Loads one phase of the save: the main phase reads the initializer data and the main part of
    /// gameState, and the gamestate phase reads camera, assets, player, the rest of gameState and
    /// audio. BeginLoad is told whether this is the main phase.
    /// </summary>
    public IEnumerator LoadGame(LoadingPhase part, string name = "") {
      if (Main.Instance.playingSpecialStory != SpecialStory.NotPlaying)
        yield break;

        if (name == "") {
          name = InitializerData.Instance.product.defaultSaveName;
        }

        Debug.Log("[load game] Loading game " + name + " (" + part + ")...");
        yield return StartCoroutine(serializer.BeginLoad(name, part == LoadingPhase.main));
        Debug.Log("[load game] ...loading content...");
        yield return StartCoroutine(Serialize(serializer, part));
        Debug.Log("[load game] ...finishing");
        serializer.EndLoad();
    }

    /// <summary>
    /// After deleting every save it writes an empty save and reapplies settings.
    /// </summary>
    public IEnumerator DestroySave() {
      if (Main.Instance.playingSpecialStory != SpecialStory.NotPlaying)
        yield break;

        Debug.Log("Destroying save...");
        yield return StartCoroutine(PlayerSaveManager.DeleteAll());

      PlayerSaveManager.Save("", true);
      Settings.Instance.ApplySettings(false, true);
    }

    /// <summary>
    /// A save writes both groups in one pass. A load reads only the group for the requested part,
    /// so loading with LoadingPhase.none reads nothing. Save and load call the members in the same
    /// order.
    /// </summary>
    IEnumerator Serialize(Serializer s, LoadingPhase part = LoadingPhase.none) {
      if (s.IsSaving || part == LoadingPhase.main) {
        InitializerData.Instance.Serialize(s);
        yield return gameState.Serialize(s, LoadingPhase.main);
      }

      if (s.IsSaving || part == LoadingPhase.gamestate) {
        Main.Instance.gameState.worldCamera.GetComponent<GlobeCamera>().Serialize(s);
        yield return WanderlustAssets.Instance.Serialize(s);
        Player.Instance.Serialize(s);
        yield return gameState.Serialize(s, LoadingPhase.gamestate);
        AudioPlayer.Serialize(s);
      }
    }

    /// <summary>
    /// Degrees per second for the spinner; a negative z rotation turns it clockwise.
    /// </summary>
    const float rotationSpeed = -100;

    /// <summary>
    /// First fades the overlay in over 0.5 s if the operation is not already done, then keeps it
    /// fully visible until the operation finishes. Unscaled time keeps the animation running while
    /// the game is paused.
    /// </summary>
    public IEnumerator ShowProgress(AsyncOperation oper, bool limitTime)
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        float startValue = 0.1f;
        if (!oper.isDone)
        {            
            loadingProgressTween.Tween(0, 1, 0.5f);
            while (loadingProgressTween.tweening)
            {
                // Max means the fade-in never lowers an overlay that is already more visible.
                loadingProgress.alpha = Mathf.Max(loadingProgress.alpha, loadingProgressTween.Loop(Time.unscaledDeltaTime));
                if (loadingProgressBar)
                {
                    // Maps progress into 0.1..1 so the bar is never empty. Example: progress 0.5
                    // gives 0.1 + 0.9 × 0.5 = 0.55.
                    loadingProgressBar.fillAmount = startValue + (1 - startValue) * oper.progress;
                }
                if (loadingProgressRotator)
                {
                    loadingProgressRotator.rotation = Quaternion.Euler(0, 0, loadingProgressRotator.eulerAngles.z + Time.unscaledDeltaTime * rotationSpeed);
                }
                if (loadingProgressRotatingGlobe)
                {
                    loadingProgressRotatingGlobe.color = new Color(1, 1, 1, loadingProgress.alpha);
                }
                yield return wait;
            }
        }

        float lastMessageTime = Time.unscaledTime; 
        float lastProgress = 0; 
        float lastProgressTime = Time.unscaledTime;
        while (!oper.isDone)
        {            
            // Only an increase in progress resets the stall timer.
            if (oper.progress > lastProgress) {
              lastProgress = oper.progress;
              lastProgressTime = Time.unscaledTime;
            }
            loadingProgress.alpha = 1f;
            if (loadingProgressBar)
            {
                loadingProgressBar.fillAmount = startValue + (1 - startValue) * oper.progress;
            }
            if (loadingProgressRotator)
            {
                loadingProgressRotator.rotation = Quaternion.Euler(0, 0, loadingProgressRotator.eulerAngles.z + Time.unscaledDeltaTime * rotationSpeed);
            }
            if (loadingProgressRotatingGlobe)
            {
                loadingProgressRotatingGlobe.color = new Color(1, 1, 1, loadingProgress.alpha);
            }

            if (Time.time - lastMessageTime > 1) {
              lastMessageTime = Time.time;
              Debug.LogFormat("Still loading, progress {0}, status {1}", oper.progress, oper.isDone);
            }

            // With limitTime, more than 7 seconds without any progress ends the coroutine early,
            // leaving the bar at its last value instead of full.
            if (limitTime && (Time.unscaledTime - lastProgressTime > 7)) {
              Debug.LogFormat("Aborting load, no progress for over 7 sec.");
              yield break;
            }


            yield return wait;
        }

        if (loadingProgressBar)
        {
            loadingProgressBar.fillAmount = 1f;
        }
    }

    /// <summary>
    /// The caller drives t; Min means the overlay only ever fades out. Example: alpha 1 and t 0.3
    /// give 0.3, and a later t of 0.5 leaves it at 0.3.
    /// </summary>
    internal void HideProgress(float t) {
        if (loadingProgressRotator)
        {
            loadingProgressRotator.rotation = Quaternion.Euler(0, 0, loadingProgressRotator.eulerAngles.z + Time.unscaledDeltaTime * rotationSpeed);
        }
        loadingProgress.alpha = Mathf.Min(loadingProgress.alpha, t);
        if (loadingProgressRotatingGlobe)
        {
            loadingProgressRotatingGlobe.color = new Color(1, 1, 1, loadingProgress.alpha);
        }
    }

    /// <summary>
    /// Plays FMOD events from command strings and keys every event by its lowercased path.
    /// </summary>
    public class Audio {

      const bool ShowFmodUIEvents = false;

      /// <summary>
      /// One instance per event path. Short tracks are released right after creation but stay in
      /// the map, which is why later plays check isValid before reusing an entry.
      /// </summary>
      internal Dictionary<string, FMOD.Studio.EventInstance> eventInstances = new Dictionary<string, FMOD.Studio.EventInstance>();
      /// <summary>
      /// Key of the music event now playing, or empty; only one music event is kept playing at a
      /// time.
      /// </summary>
      internal string currentlyPlayingMusicEvent = "";
      internal string currentlyPlayingAmbienceEvent = "";
      /// <summary>
      /// A non-null coroutine means the value is restored after a time delay; a null coroutine
      /// means it waits for the next command that contains a stage part. paramValue is the value to
      /// restore.
      /// </summary>
      public struct DelayedParamData {
        public Coroutine coroutine;
        public float paramValue;
      }
      Dictionary<string, Dictionary<string, DelayedParamData>> delayedParamsForEvent = new Dictionary<string, Dictionary<string, DelayedParamData>>();
      /// <summary>
      /// Event path mapped to the timeline position saved when the event was stopped; the next
      /// creation of the event resumes from there.
      /// </summary>
      internal Dictionary<string, int> pausableEvents = new Dictionary<string, int>();

      public void Serialize(Serializer s) {
        s.BeginGroup("fmod");
        s.Serialize("currentlyPlayingMusicEvent", ref currentlyPlayingMusicEvent);
        s.Serialize("currentlyPlayingAmbienceEvent", ref currentlyPlayingAmbienceEvent);
        s.Serialize("delayedParamsForEvent", ref delayedParamsForEvent);
        s.Serialize("pausableEvents", ref pausableEvents);

        // For each playing instance it writes "path,position,name:value,...;", with the timeline
        // position in milliseconds.
        if (s.IsSaving) {
          StringBuilder sb = new StringBuilder();  
          foreach (var ev in eventInstances.Values) { 
            PLAYBACK_STATE state;          
            ev.getPlaybackState(out state);

            if (state == PLAYBACK_STATE.PLAYING) {

              EventDescription eventDescription;
              ev.getDescription(out eventDescription);
              string path;
              eventDescription.getPath(out path);

              sb.Append(path);

              int timelinePosition;
              ev.getTimelinePosition(out timelinePosition);

              sb.AppendFormat(",{0}", timelinePosition);

              int paramCount = 0;
              ev.getParameterCount(out paramCount);
              for (int i = 0; i < paramCount; i++) {
                FMOD.Studio.ParameterInstance param;
                ev.getParameterByIndex(i, out param);
                FMOD.Studio.PARAMETER_DESCRIPTION paramDesc;
                param.getDescription(out paramDesc);
                float paramValue = 0;
                param.getValue(out paramValue);

                sb.AppendFormat(",{0}:{1}", (string) paramDesc.name, paramValue);
              }
              sb.Append(";");
            }


          }
          string fmod_state = sb.ToString();

          s.Serialize("fmod_state", ref fmod_state);
        } else {
          string fmod_state = "";

          s.Serialize("fmod_state", ref fmod_state);

          // The empty text after the final ';' has fewer than two items and is skipped.
          foreach (string eventInfo in fmod_state.Split(';')) {
            string[] infoItems = eventInfo.Split(',');
            if (infoItems.Length >= 2) {
              // Lowercased so the key matches what PlayFModEvent stores.
              string eventId =  infoItems[0].ToLower();
              int timelinePosition = int.Parse(infoItems[1]);
              // Creates the instance without starting it, so parameters and timeline position are
              // set before start. It also stops any other music or ambience and records the
              // current one.
              PlayFModEvent(eventId, false);
              // The key is missing only when creation threw inside PlayFModEvent.
              if (eventInstances.ContainsKey(eventId)) {
                Debug.LogFormat("[fmod] Load: event {0} pos {1}", eventId, timelinePosition);
                for (int i = 2; i < infoItems.Length; i++) {
                  string[] paramParts = infoItems[i].Split(':');
                  if (paramParts.Length == 2) {
                    string paramName = paramParts[0];
                    float paramValue = float.Parse(paramParts[1]);
                    eventInstances[eventId].setParameterValue(paramName, paramValue);
                  }
                }
                eventInstances[eventId].setTimelinePosition(timelinePosition);
                eventInstances[eventId].start();
              }
            }
          }
        }
        
        s.EndGroup();
      }

      /// <summary>
      /// For pausable events the position is read before stopping, so the next PlayFModEvent
      /// resumes there. The entry stays in eventInstances, and only the music and ambience markers
      /// are cleared.
      /// </summary>
      private void StopFModEvent(string key, FMOD.Studio.EventInstance value) {
        Debug.Log("[FMOD] stopping event " + key);
        if (pausableEvents.ContainsKey(key)) {
            int timelinePosition;
            value.getTimelinePosition(out timelinePosition);
            pausableEvents[key] = timelinePosition;
        }

        value.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        value.release();
        if (key == currentlyPlayingMusicEvent) {
          currentlyPlayingMusicEvent = "";
        }
        if (key == currentlyPlayingAmbienceEvent) {
          currentlyPlayingAmbienceEvent = "";
        }
      }

      private void StopAllFModEvents(string cmd) {
        foreach (var kvp in eventInstances) {
          // Prefix match, so "event:/music/" stops every music event.
          if (kvp.Key.StartsWith(cmd)) {
            if (kvp.Value.isValid()) {
              StopFModEvent(kvp.Key, kvp.Value);
            }
          }
        }
      }

      /// <summary>
      /// WaitForSeconds uses scaled time, so this delay does not advance while the game is paused.
      /// After the wait it sets the value and removes the pending entry.
      /// </summary>
      internal IEnumerator SetDelayedFMODParameter(string eventPath, string paramName, float paramVal, float delay) {
        yield return new WaitForSeconds(delay);
        float realVal, linearVal;
        eventInstances[eventPath].getParameterValue(paramName, out realVal, out linearVal);
        Debug.LogFormat("[FMOD] {0}: *{1}->{2}", paramName, linearVal, paramVal);
        eventInstances[eventPath].setParameterValue(paramName, paramVal);
        delayedParamsForEvent[eventPath].Remove(paramName);
      }

      private void PrintFmodState() {
        Debug.LogFormat("[fmod] Loaded banks: {0}", string.Join(", ", RuntimeManager.LoadedBanks));
        Debug.LogFormat("[fmod] Playing events: {0}", string.Join(", ", eventInstances.Keys.ToArray()));
      }

      /// <summary>
      /// Waits on the first playing event whose key starts with the lowercased prefix. If none is
      /// playing it returns at once and skips the extra delay.
      /// </summary>
      public IEnumerator WaitUntilMusicEnds(string music, float delay, float maxTime, float maxSoundLength = 0) {
        music = music.ToLower();
        string realEvent = null;

        foreach (var kvp in eventInstances) {
          if (kvp.Key.StartsWith(music)) {
            FMOD.Studio.PLAYBACK_STATE state;
            eventInstances[kvp.Key].getPlaybackState(out state);
            if (state == FMOD.Studio.PLAYBACK_STATE.PLAYING) {
              realEvent = kvp.Key;
              break;
            }
          }
        }

        if (realEvent == null) {
          Debug.Log("[FMOD] not waiting, track not playing: " + music);
          yield break;
        }

        Debug.Log("[FMOD] waiting until end " + realEvent);

        float startTime = Time.unscaledTime;
        Func<bool> isStillPlaying = () => {
          FMOD.Studio.PLAYBACK_STATE state;
          eventInstances[realEvent].getPlaybackState(out state);
          if (state != FMOD.Studio.PLAYBACK_STATE.PLAYING) {
            Debug.Log("[FMOD] waiting ended, track not playing");
            return false;
          }
          // Timeline position is in milliseconds. Example: maxSoundLength 30 stops waiting after
          // 30000 ms of playback; 0 disables this check.
          if (state == FMOD.Studio.PLAYBACK_STATE.PLAYING && maxSoundLength > 0) {
            int position;
            eventInstances[realEvent].getTimelinePosition(out position);
            if (position > maxSoundLength * 1000) {
              Debug.Log("[FMOD] waiting ended, track position over " + maxSoundLength);
              return false;
            }
          }
          return true;
        };
        while (isStillPlaying()) {
          // maxTime is measured in unscaled seconds from the start of the wait.
          if (Time.unscaledTime - startTime > maxTime) {
              Debug.Log("[FMOD] Waiting more than sec.: " + maxTime);
              break;
          }

          yield return null;
        }
        if (delay > 0) {
          yield return new WaitForSeconds(delay);
        }
        Debug.Log("[FMOD] wait finished");
      }


      /// <summary>
      /// Command grammar: "path" plays, "path,stop" stops, and "event:/music/stop" or
      /// "event:/ambience/stop" stop a whole group. Extra parts "name:value" set a parameter;
      /// "name:*value" sets it and restores the previous value after 1 s; "name:value:delay"
      /// restores after delay seconds; "name:**value" restores on the next command containing a
      /// stage part.
      /// </summary>
      public void PlayFModEvent(string cmd, bool start = true) {
        cmd = cmd.ToLower();

        if (!cmd.Contains("/ui/")) {
          Debug.Log("[FMOD] command: " + cmd);
        }

        var commandParts = cmd.Split(',');

        var eventId = commandParts[0];

        var param = commandParts.Length > 1 ? commandParts[1] : "";

        bool isMusic = eventId.StartsWith("event:/music/");
        bool isAmbience = eventId.StartsWith("event:/ambience/");
        bool isShortTrack = !isMusic && !isAmbience;

        // The full command is compared, so these group stops only match with no extra parts.
        if (cmd == "event:/music/stop") {
          StopAllFModEvents("event:/music/");
          return;
        }
        if (cmd == "event:/ambience/stop") {
          StopAllFModEvents("event:/ambience/");
          return;
        }

        if (param == "stop") {
          if (eventInstances.ContainsKey(eventId)) {
            StopFModEvent(eventId, eventInstances[eventId]);
          }
        } else {
          // Switching to a different music or ambience event fades out the whole group first;
          // replaying the current one keeps its instance.
          if (isMusic && eventId != currentlyPlayingMusicEvent) {
            StopAllFModEvents("event:/music/");
          } else if (isAmbience && eventId != currentlyPlayingAmbienceEvent) {
            StopAllFModEvents("event:/ambience/");
          } 
          // An instance is created when none exists or the stored handle is no longer valid.
          if (!eventInstances.ContainsKey(eventId) || !eventInstances[eventId].isValid()) {
            try {
              if (!cmd.Contains("/ui/")) {
                Debug.Log("[FMOD] starting event " + eventId);
              }
              var ev = RuntimeManager.CreateInstance(eventId);
              eventInstances[eventId] = ev;

              if (pausableEvents.ContainsKey(eventId)) {
                ev.setTimelinePosition(pausableEvents[eventId]);
              }

              if (start) {
                ev.start();
              }
              // Short tracks are released at once so FMOD frees them when they finish; music and
              // ambience are kept so they can be stopped later.
              if (isShortTrack) {
                ev.release();
              }
              if (isMusic) {
                currentlyPlayingMusicEvent = eventId;
              }
              if (isAmbience) {
                currentlyPlayingAmbienceEvent = eventId;
              }
            } catch (Exception e) {
              // On failure it logs the loaded banks and active events and returns, so no
              // parameters are applied.
              Debug.LogErrorFormat("[FMOD] Error {0}", e);
              PrintFmodState();
              return;
            }
          }

          bool isStageCommand = false;
          // This first pass only looks for a stage part; malformed parts are logged here and again
          // in the parameter loop below.
          for (int i = 1; i < commandParts.Length; i++) {
              string[] parsedPart_ = commandParts[i].Split(':');
              if (parsedPart_.Length != 2) {
                  Debug.LogError("Invalid fmod command: " + cmd);
                  continue;
              }
              if (parsedPart_[0] == "stage") {
                isStageCommand = true;
                break;
              }
          }

          Dictionary<string, DelayedParamData> delayedParams = null;
          delayedParamsForEvent.TryGetValue(eventId, out delayedParams);
          // A stage command restores every value waiting for a stage (null coroutine) before this
          // command's own parameters are set.
          if (delayedParams != null) {
            if (isStageCommand) {
              List<string> delayedParamsToRemove = new List<string>();
              foreach (var delayedParam in delayedParams) {
                if (delayedParam.Value.coroutine == null) {
                  float realParamVal, paramValFinal;
                  eventInstances[eventId].getParameterValue(delayedParam.Key, out realParamVal, out paramValFinal);
                  Debug.LogFormat("[FMOD] {0}: **{1}->{2}", delayedParam.Key, paramValFinal, delayedParam.Value.paramValue);
                  eventInstances[eventId].setParameterValue(delayedParam.Key, delayedParam.Value.paramValue);
                  delayedParamsToRemove.Add(delayedParam.Key);
                }
              }
              foreach (string delayedParamName in delayedParamsToRemove) {
                delayedParams.Remove(delayedParamName);
              }
            }
          } else {
            // The first play of an event creates its empty map of pending values.
            delayedParams = new Dictionary<string, DelayedParamData>();
            delayedParamsForEvent.Add(eventId, delayedParams);
          }


          if (commandParts.Length > 1) {
            for (int i = 1; i < commandParts.Length; i++) {
                string[] parsedPart = commandParts[i].Split(':');
                if (parsedPart.Length < 2) {
                    Debug.LogError("Invalid fmod command: " + cmd);
                    continue;
                }

                string paramName = parsedPart[0];
                float realParamVal, paramValFinal;
                eventInstances[eventId].getParameterValue(paramName, out realParamVal, out paramValFinal);

                // A new value for a parameter with a pending restore cancels that restore and
                // keeps its saved value as the baseline. Example: intensity 0, "intensity:*1",
                // then "intensity:*2" within a second sets 2 and still restores 0.
                if (delayedParams.ContainsKey(paramName)) {
                  var delayedParam = delayedParams[paramName];
                  if (delayedParam.coroutine != null) {
                    Main.Instance.StopCoroutine(delayedParam.coroutine);
                  }
                  delayedParams.Remove(paramName);
                  paramValFinal = delayedParam.paramValue;
                }

                int paramCase = 0;
                bool setDelayedAfterStage = false;
                bool setDelayedFromNow = false;
                float delay = 0;

                // "**" is tested before "*" because it also starts with "*".
                if (parsedPart[1].StartsWith("**")) {
                  setDelayedAfterStage = true;
                  paramCase = 2;
                } else if (parsedPart[1].StartsWith("*")) {
                  setDelayedFromNow = true;
                  paramCase = 1;
                  delay = 1;
                } else {
                  if (parsedPart.Length >= 3) {
                    setDelayedFromNow = true;
                    delay = float.Parse(parsedPart[2]);
                  }
                }
                // paramCase is the number of leading asterisks to strip. Example: "**0.5" gives
                // 0.5.
                float paramVal = float.Parse(parsedPart[1].Substring(paramCase));
                eventInstances[eventId].setParameterValue(paramName, paramVal);
                if (setDelayedFromNow) {
                  Debug.LogFormat("[FMOD] {0}: {1}->{2}", paramName, paramValFinal, paramVal);
                  var coroutine = Main.Instance.StartCoroutine(SetDelayedFMODParameter(eventId, paramName, paramValFinal, delay));
                    delayedParams[paramName] = new DelayedParamData() {
                      coroutine = coroutine,
                      paramValue = paramValFinal
                    };
                } else if (setDelayedAfterStage) {
                  Debug.LogFormat("[FMOD] {0}: {1}->{2}", paramName, paramValFinal, paramVal);
                    delayedParams[paramName] = new DelayedParamData() {
                      coroutine = null,
                      paramValue = paramValFinal
                    };
                }
            }
          }

        }
      } 

        /// <summary>
        /// Forgets every pausable event and its saved position.
        /// </summary>
        internal void ClearPausableEvents() {
          pausableEvents.Clear();
        }

        internal void AddPausableEvent(string value) {
          // Lowercased to match eventInstances keys; an already registered event keeps its saved
          // position.
          value = value.ToLower();
          if (!pausableEvents.ContainsKey(value)) {
            pausableEvents[value] = 0;
          }
        }
    }
}

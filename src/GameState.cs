/*
 * Runs an Ink story inside the Unity scene and turns its output into story text, choice buttons,
 * map routes, map labels, backgrounds and sound. Enter builds a Story from the selected JSON and
 * starts OnAdvanceStory, which continues the story line by line. It runs each tag and each '>>>'
 * line as a command and shows the remaining text through CreateContentView and
 * UpdateChoiceGroupViews. Commands are named coroutines looked up in registeredCommands, with Ink
 * functions as the fallback, and synchronous variants serve label texts and divert probes. Paths,
 * DescriptionWidgets, choiceContainerViews, locationDict and an optional PathMovement on the same
 * GameObject are shared by the map commands, and inkRunningCounter makes a new OnAdvanceStory wait
 * while another run holds it. Saving stores the Ink state plus the last command of each kind, and
 * loading replays those commands to rebuild the scene.
 */
using Ink.Runtime;
using P31UI;
using P31Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using WPM;
using StoryViewElementType = ContentManager.StoryElementType;

/// <summary>
/// Sits on a GameObject next to an optional PathMovement component; many methods look that
/// component up on every call, and its presence is what the code treats as travelling.
/// </summary>
public class GameState : MainState
{
    /// <summary>
    /// Ink variable name to value, carried from one story to the next: saveVariable and
    /// EndGame_Auto write it, Enter copies each entry into a new Story that declares the variable,
    /// and Serialize stores it with the save.
    /// </summary>
    [Serializable]
    public class InkVariables : SerializableDictionary<string, object>
    {
    }

    /// <summary>
    /// Location name to LatLon; GetLatLonFromString checks it before any parsing, and label lookups
    /// cache the scene labels they find into it.
    /// </summary>
    [Serializable]
    public class StringLocDict : SerializableDictionary<string, LatLon>
    {
    }

    /// <summary>
    /// Travel text mark name to the CurrentTravelTextNumber value recorded when the mark was set.
    /// </summary>
    [Serializable]
    public class Stringintdict : SerializableDictionary<string, int>
    {
    }

    /// <summary>
    /// Ink JSON asset for the story being played; Enter reads it right after calling
    /// InitializerData.Instance.SetupInk and disables this component if it is still null.
    /// </summary>
    [System.NonSerialized]
    public TextAsset storyJSON;

    public Story story;
    public StoryLayout[] layouts;
    public UILayoutSnapshot[] snapshots;
    /// <summary>
    /// Ink path jumped to by OnSpecialButtonPressed; set by the special-button command and kept in
    /// the save, so a restored button still leads to the same place.
    /// </summary>
    private string specialButtonDivert = "";

    /// <summary>
    /// Layout that all story output goes through: Awake sets it to layouts[0] and ChangeLayout
    /// replaces it, so every view, tween or background call acts on whichever layout is current at
    /// that moment.
    /// </summary>
    [HideInInspector]
    public StoryLayout storyLayout;
    public InventoryBag[] inventoryBagTypes;

    /// <summary>
    /// Bag ids offered by the packing panel; 'packing bag-available=id' adds one,
    /// 'bag-available=clear' empties the list, and it is stored in the full save.
    /// </summary>
    public StringList availableBags = new StringList();

    public PackingPanel packingPanel;
    public StoryIntroScreen storyTitlePage;

    /// <summary>
    /// Set true by ChooseChoice and AdvanceStory; nothing in this class sets it back to false.
    /// </summary>
    public bool hasMadeAChoice;

    public SettingsView settingsView;
    public SettingsButton settingsButton;

    public Camera uiCamera;

    public Dictionary<string, ChoiceGroupContainerView> choiceContainerViews = new Dictionary<string, ChoiceGroupContainerView>();

    public RectTransform uiCanvas;

    public RectTransform mapUICanvas;

    public MapChoicesManager mapChoicesManager;

    public AnimationCurve bkgImageAnimationCurve = new AnimationCurve();

    /// <summary>
    /// Lower-case command word to its coroutine, filled once by RegisterCommands in Awake;
    /// ParseAndRunCommand and its synchronous twin lower-case the first word before the lookup, so
    /// names must be registered in lower case.
    /// </summary>
    private Dictionary<string, CommandDelegate> registeredCommands = new Dictionary<string, CommandDelegate>();
    /// <summary>
    /// Optional message logged as a warning each time the matching command runs.
    /// </summary>
    private Dictionary<string, string> registeredCommandsWarnings = new Dictionary<string, string>();

    /// <summary>
    /// Line style used by ShowPath(name, list) for routes drawn by 'showpath'; replaced by
    /// 'pathparams' and also by the virtual path that the MapPathLabel overload of
    /// ShowPathDescription creates.
    /// </summary>
    private LineSettings currentLineSettings = new LineSettings();

    /// <summary>
    /// Style for new label widgets in ShowPathDescription, including alignment, offsets and travel
    /// visibility; replaced by 'pathdescparams' and by each text of a label shown through the
    /// MapPathLabel overload.
    /// </summary>
    private DescSettings currentDescSettings = new DescSettings();

    /// <summary>
    /// Survives Clear and is emptied only by ClearGlobalState.
    /// </summary>
    private InkVariables globalInkVariables = new InkVariables();

    /// <summary>
    /// Panel name to panel for the 'open' command; RegisterBasicPanel hides each panel as it is
    /// added.
    /// </summary>
    private Dictionary<string, BasicPanel> basicPanels = new Dictionary<string, BasicPanel>();

    public float pathMovement_standardDelayForChoices = 4f;
    public float pathMovement_standardDelayForTraveltext = 3f;
    public int pathMovement_standardTraveltextsSkippedBeforeChoice = 3;

    /// <summary>
    /// Number of non-null choice views handed to the last RenderChoicesDelayed; reset to zero when
    /// it starts and counted up as each view renders.
    /// </summary>
    public int numVisibleChoices { get; private set; }

    /// <summary>
    /// Marker for the player when not travelling; created in Awake, and SetPlayerLocation keeps at
    /// most one of this and the trip marker visible.
    /// </summary>
    private MapAttacher playerLocationIndicator;
    /// <summary>
    /// Marker shown instead of playerLocationIndicator when SetPlayerLocation is called with trip
    /// set; its child 'icon' image is swapped by the transport-mode-icon UI setting.
    /// </summary>
    private MapAttacher playerLocationIndicator_Trip;

    [HideInInspector]
    public bool storyBlockedByUI;

    [HideInInspector]
    public WorldMapGlobe map;
    [HideInInspector]
    public Camera worldCamera;
    [HideInInspector]
    public LatLon playerLocation;
    [HideInInspector]
    public LatLon mapCenter;

    /// <summary>
    /// Route name to its PathDesc; holds drawn routes, single-point paths made for labels, map
    /// paths registered by showlabel and cached '_backwards' copies, all looked up by name from
    /// commands.
    /// </summary>
    public Dictionary<string, PathDesc> Paths = new Dictionary<string, PathDesc>();
    /// <summary>
    /// Choice group id to the label widget its choices attach to; AddPathDescription needs an
    /// entry, and HidePath destroys the widgets here that belong to the removed path.
    /// </summary>
    public Dictionary<string, DescriptionWidget> DescriptionWidgets = new Dictionary<string, DescriptionWidget>();
    /// <summary>
    /// Canvas groups to fade while a PathMovement exists; HideComponentInTravel adds them and
    /// SetStateOfComponentsInTravel switches them. Destroyed entries are skipped, and the list is
    /// emptied only by Clear.
    /// </summary>
    private List<CanvasGroup> hideInTravel = new List<CanvasGroup>();
    private List<GameObject> hideInTravel_objs = new List<GameObject>();

    /// <summary>
    /// Saved with the game, so TRAVELTEXT_SINCE keeps counting across a load.
    /// </summary>
    private Stringintdict TravelTextDict = new Stringintdict();

    public GameObject specialButton_mapZoomIn;
    public GameObject specialButton_mapZoomOut;

    /// <summary>
    /// Running number of travel texts; nothing in this class increments it, and MarkTravelText and
    /// TravelTextSince compare against it.
    /// </summary>
    [HideInInspector] public int CurrentTravelTextNumber;

    /// <summary>
    /// Count of non-instant content views created, exposed to ink as getContentCount; margin
    /// repetition is measured against it, and ClearContent sets it to zero.
    /// </summary>
    private int storyContentCount;
    private int lastMarginContentCount;
    private string lastMarginText = "";
    public int textBufferSize = 10000;
    /// <summary>
    /// Used by GetTimeBetweenParagraphs as seconds per character of the previous paragraph, with
    /// intervalAfterParagraphMin as the floor, both scaled by twice the paragraph speed setting.
    /// </summary>
    public float intervalAfterParagraphMult = 0.01f;
    public float intervalAfterParagraphMin = 0.1f;
    /// <summary>
    /// Seconds before choices appear when lines are typed out one by one; OnAdvanceStory scales it
    /// by twice the paragraph speed.
    /// </summary>
    public float intervalBeforeChoices = 0.3f;
    /// <summary>
    /// A margin text equal to the last one is dropped unless more than this many content views have
    /// been created since it appeared.
    /// </summary>
    public int marginContentInterval = 4;

    /// <summary>
    /// Text of the last chosen choice, passed to the next content view's LayoutText and then
    /// cleared, so only the first line after a choice receives it.
    /// </summary>
    private string lastChosenChoice = "";

    /// <summary>
    /// Time.time when the current background image was shown; UpdateStoryBackgroundAnimation
    /// evaluates bkgImageAnimationCurve at the seconds since then.
    /// </summary>
    private float backgroundChangedTime;
    private const float MIN_FLOATINGTEXT_DELAY = 0.5f;
    
    /// <summary>
    /// Name given to the normal player marker in Awake; the trip marker gets its own name there.
    /// </summary>
    public const string PLAYER_LOCATION_INDICATOR_NAME = "[Player]";

    /// <summary>
    /// Static, so every GameState shares one table; Clear empties it and Serialize stores it.
    /// </summary>
    public static StringLocDict locationDict = new StringLocDict();
    /// <summary>
    /// Trimmed text of the command being run; route, label and custom path commands copy it into
    /// their replay lists, so it has to be set before the command body runs.
    /// </summary>
    public static string lastCommand = "";
    /// <summary>
    /// UI setting key to the 'ui' or 'story' command that recreates it; each key holds only its
    /// newest command, and loading replays them through ProcessSerializedCommands.
    /// </summary>
    private Dictionary<string,string> lastUICommands = new Dictionary<string, string>();
    /// <summary>
    /// Shown route name to the showroute command that drew it; hideroute removes the entry, so
    /// hidden routes aren't redrawn on load.
    /// </summary>
    private Dictionary<string,string> lastRouteCommands = new Dictionary<string, string>();
    /// <summary>
    /// Label name to the showlabel command that showed it; hidelabels removes entries by name or
    /// clears them all.
    /// </summary>
    private Dictionary<string,string> lastLabelCommands = new Dictionary<string, string>();
    /// <summary>
    /// Only the audio 'switch' setting is recorded here; one-shot sounds aren't replayed on load.
    /// </summary>
    private Dictionary<string,string> lastAudioCommands = new Dictionary<string, string>();
    /// <summary>
    /// Newline-separated showpath, showpathdesc, addlabel, pathparams and pathdescparams commands
    /// issued since the last hidepath or pathparams, replayed in order before a PathMovement is
    /// rebuilt on load.
    /// </summary>
    private string lastCustomPathCommands = "";

    private float lastFloatingTextTime;

    /// <summary>
    /// Stamp ids unlocked by 'ui unlock-stamp'; it is the only field the main loading phase of
    /// Serialize handles, and only ClearStamps empties it.
    /// </summary>
    public StringList unlockedStamps = new StringList();

    [HideInInspector]
    public bool debugChoicesVisible;
    
    /// <summary>
    /// One entry per OnAdvanceStory run in progress, holding that run's stack trace; a new run
    /// waits while the list is non-empty. A run stopped from outside never removes its own entry,
    /// so code that stops coroutines clears the list as well.
    /// </summary>
    [HideInInspector] public List<string> inkRunningCounter = new List<string>();

    [HideInInspector]
    public ChoiceGroupContainerView storyChoiceGroupContainer;

    /// <summary>
    /// When true, OnAdvanceStory blocks each new view and lets the content manager's thread reveal
    /// it; when false, it waits for each view to finish typing and adds timed pauses before and
    /// after choices. Enter sets it to true.
    /// </summary>
    public bool printAllAtOnce = true;

    /// <summary>
    /// Set by ClickChevronButton and reset whenever a chevron is created; the end of story,
    /// new-page and 'wait for click' poll it every frame.
    /// </summary>
    public bool chevronButtonClicked;

    /// <summary>
    /// Entries of running 'wait for traveltext' commands; cmdWait polls waitComplete and removes
    /// its own entry, and this class never sets the flag itself.
    /// </summary>
    internal List<WaitForTraveltextData> waitForTraveltextList = new List<WaitForTraveltextData>();

    /// <summary>
    /// Lines queued ahead of the Ink story; storyContinue returns them first, oldest first, before
    /// calling story.Continue.
    /// </summary>
    internal List<string> storyBuffer = new List<string>();

    public class WaitForTraveltextData
    {
        public bool waitComplete = false;
    }
    
    /// <summary>
    /// Name of the shown background sprite, or "map" when none is shown; RenderChoicesDelayed shows
    /// the map interactivity hint only when it is "map".
    /// </summary>
    [HideInInspector]
    public string lastUsedBkgName = "map";
    /// <summary>
    /// Whether the current background uses the palette recolour material.
    /// </summary>
    [HideInInspector]
    public bool lastUsedRecolor = true;

    public enum BackgroundAnim
    {
        None,
        Default,
        ZoomOut
    }

    /// <summary>
    /// Zoom mode for the current background; Default and ZoomOut both scale by the animation curve,
    /// and None holds scale 1.
    /// </summary>
    private BackgroundAnim currentAnim = BackgroundAnim.Default;

    private ContentView ShowContent_result;
    /// <summary>
    /// Returns the stored command for key, or an empty string when none is recorded.
    /// </summary>
    public string LastUICommands(string key) {
        if(!lastUICommands.ContainsKey(key))
            return "";
        return lastUICommands[key];
    }

    [HideInInspector]
    public bool forbidSaving = false;

    /// <summary>
    /// Copy of the skip input taken once per frame in Update, so coroutines that wait for the end
    /// of the frame all read the same value for that frame.
    /// </summary>
    internal bool skipPressedThisFrame;
    /// <summary>
    /// Set false by Enter and true once Enter_ has loaded the save; the first content line, choice
    /// set, title page or new-page chevron that finds it true fades out the fade panel and clears
    /// it, so the fade happens once.
    /// </summary>
    private bool allowFadeOut;
    /// <summary>
    /// Set when a story ends through 'story load' or an END-STORY that moves on, so the next Enter_
    /// starts the new story without loading the save and then saves it.
    /// </summary>
    private bool loadingBecauseOfLoadCommand;
    /// <summary>
    /// Choices made in this session; MakeChoice asks for a rating once it passes 15 outside travel
    /// with progress above 30, then starts counting again.
    /// </summary>
    private int choicesThisSession;
    internal float textScaleFactor;
    internal float aspectFraction;

    /// <summary>
    /// Command handler: gets the whole token array with words[0] as the command name, and may yield
    /// to run over several frames.
    /// </summary>
    private delegate IEnumerator CommandDelegate(string[] args);

    /// <summary>
    /// The layout's alternative container when the layout marks it as horizontal, otherwise null;
    /// UpdateChoiceGroupViews uses it to pick the horizontal choice group pool.
    /// </summary>
    public ChoiceGroupContainerView horizontalChoiceGroupContainer {
        get {
            if(!storyLayout.alternativeChoiceGroupContainerIsHorizontal)
                return null;
            return storyLayout.alternativeChoiceGroupContainer;
        }
    }
    
    /// <summary>
    /// With LoadingPhase.main only the stamp list is read or written; any other phase handles the
    /// whole game. Each s.Serialize call writes the field when saving and assigns it when loading,
    /// so both directions must go through the same keys in the same order, and the yields let
    /// command replays run over several frames.
    /// </summary>
    public IEnumerator Serialize(Serializer s, LoadingPhase part=LoadingPhase.none) {
        if(part == LoadingPhase.main) {
            s.BeginGroup("GameState");

            s.Serialize("unlockedStamps", ref unlockedStamps);

            s.EndGroup();
            yield break;
        }

        s.BeginGroup("GameState");

        s.Serialize("unlockedStamps", ref unlockedStamps);
        s.Serialize("availableBags", ref availableBags);
        
        s.Serialize("playerLocation", ref playerLocation);
        s.Serialize("mapCenter", ref mapCenter);
        
        // Marker visibility is read from the scene first so saving writes it; when loading, the
        // same locals receive the saved values.
        bool indicatorVisible = playerLocationIndicator.gameObject.activeSelf;
        bool tripIndicatorVisible = playerLocationIndicator_Trip.gameObject.activeSelf;
        s.Serialize("indicatorVisible", ref indicatorVisible);
        s.Serialize("tripIndicatorVisible", ref tripIndicatorVisible);

        if(s.IsLoading) {
            // Markers are placed at the restored location directly rather than through
            // SetPlayerLocation, so a camera lock doesn't stop them.
            playerLocationIndicator.Init((Vector2)playerLocation);
            playerLocationIndicator_Trip.Init((Vector2)playerLocation);

            playerLocationIndicator.gameObject.SetActive(indicatorVisible);
            playerLocationIndicator_Trip.gameObject.SetActive(tripIndicatorVisible);
        }

        // Locations
        s.Serialize("locationDict", ref locationDict);

        // UI
        yield return SerializeUI(s);

        // Travel text
        s.Serialize("specialButtonDivert", ref specialButtonDivert);
        // Stored after SerializeUI, so the replayed UI commands run before these counters are
        // restored.
        s.Serialize("TravelTextDict", ref TravelTextDict);
        s.Serialize("CurrentTravelTextNumber", ref CurrentTravelTextNumber);
        s.Serialize("storyContentCount", ref storyContentCount);
        s.Serialize("lastMarginContentCount", ref lastMarginContentCount);
        s.Serialize("lastMarginText", ref lastMarginText);

        // Restored as a raw Time.time value.
        s.Serialize("backgroundChangedTime", ref backgroundChangedTime);
        s.Serialize("lastFloatingTextTime", ref lastFloatingTextTime);
        
        s.Serialize("lastFloatingTextTime", ref lastFloatingTextTime);

        // Movement
        yield return SerializeMovement(s);

        //Story
        string storyJson = "";
        // The Ink state travels as one JSON string: ToJson fills it when saving, and LoadJson
        // applies it when loading, after the UI replay has already run.
        if(s.IsSaving) {
            storyJson = story.state.ToJson();
        }
        s.Serialize("storyJson", ref storyJson);
        if(s.IsLoading) {
            story.state.LoadJson(storyJson);
        }
        // Stored after the Ink state; loading only refills the dictionary and doesn't copy its
        // values into the story.
        s.Serialize("globalInkVariables", ref globalInkVariables);
        if(s.IsLoading) {
            string vars = "Global ink variables @ serialize: ";
            for(int i=0;i<globalInkVariables.Count;i++) {
                vars += globalInkVariables.ElementAt(i).Key + "=" + globalInkVariables.ElementAt(i).Value + "; ";
            }
            Debug.Log(vars);
        }

        // The content manager reads and writes its own part inside this group.
        storyLayout.contentManager.Serialize(s);
        
        // Cam
        if(mapChoicesManager && mapChoicesManager.cameraOperator) {
            // Written only when both the manager and its camera operator exist, so the scene must
            // have them on both save and load for the entries to line up.
            yield return mapChoicesManager.cameraOperator.Serialize(s);
        }

        // Opened by image:
        Transform documentContainer = storyLayout.canvasGroup.transform.Find("Story Page");
        // Keeps the 'Story Page' child's alpha, so a page that a command hid or dimmed comes back
        // the same after a load.
        if(documentContainer) {
            CanvasGroup cg = documentContainer.GetComponent<CanvasGroup>();
            if(cg) {
                float alpha = cg.alpha;
                s.Serialize("storyPageCanvasGroup.alpha", ref alpha);
                if(s.IsLoading) {
                    cg.alpha = alpha;
                }
            }
        }

        if(s.IsLoading) {
            // Tiles are refreshed once everything is restored, since the camera and map may have
            // moved.
            WorldMapGlobe.instance.ResetTiles();
        }

        s.EndGroup();
    }

    /// <summary>
    /// Replays stored command strings. Unlike ParseAndRunCommand it skips exactly empty entries
    /// (such as the last piece after splitting on '\n'), looks up the first word without
    /// lower-casing, logs no warnings, and quietly ignores words that aren't registered commands
    /// instead of calling Ink.
    /// </summary>
    IEnumerator ProcessSerializedCommands(string[] cmds) {
        foreach(string cmdNoTrim in cmds) {
            string cmd = cmdNoTrim.Trim(' ','\n','\r','\t');
            // lastCommand is set before the handler runs, so a replayed route or label command
            // records the same text again.
            lastCommand = cmd;

            if(cmdNoTrim == "")
                continue;

            // Tokens are either a double-quoted run, where a doubled quote stands for one quote,
            // or a run of non-space characters. For example, showpathdesc r 0.5 "Old ""town""
            // gate" becomes showpathdesc, r, 0.5 and Old "town" gate once the next line strips the
            // outer quotes.
            IEnumerable<string> rawWords = Regex.Matches(lastCommand, @"\""(\""\""|[^\""])+\""|[^ ]+", RegexOptions.IgnorePatternWhitespace).Cast<Match>().Select(m => m.Value);
            string[] words = rawWords.Select(m => m.StartsWith("\"") ? m.Substring(1, m.Length - 2).Replace("\"\"", "\"") : m).ToArray();
            Debug.Log("Calling: " + lastCommand);
            CommandDelegate value = null;
            if(registeredCommands.TryGetValue(words[0], out value)) { 
                // StartCoroutine runs the handler on this component while the replay waits for it
                // to finish before taking the next command.
                yield return StartCoroutine(value(words)); 
            }
        }
    }

    /// <summary>
    /// The palette is set before the commands replay, and the replay order is UI, routes, labels,
    /// then audio, so route and label commands run in whatever layout the UI commands restored.
    /// </summary>
    IEnumerator SerializeUI(Serializer s) {
        s.BeginGroup("ui");

        // palette
        string palette = Palettes.Instance.LastPersistentPalette;
        s.Serialize("LastPersistentPalette", ref palette);
        if(s.IsLoading) {
            // Applied with the same flags as the 'instant-palette' UI setting.
            Palettes.Instance.SetCurrentPalette(palette, true, false, true);
        }
        

        // commands
        s.Serialize("lastUICommands", ref lastUICommands);
        s.Serialize("lastRouteCommands", ref lastRouteCommands);
        s.Serialize("lastLabelCommands", ref lastLabelCommands);
        s.Serialize("lastAudioCommands", ref lastAudioCommands);
        // Replay happens only when loading; the dictionaries above have just been filled from the
        // save.
        if(s.IsLoading) {
            yield return ProcessSerializedCommands(lastUICommands.Values.ToArray());
            yield return ProcessSerializedCommands(lastRouteCommands.Values.ToArray());
            yield return ProcessSerializedCommands(lastLabelCommands.Values.ToArray());
            yield return ProcessSerializedCommands(lastAudioCommands.Values.ToArray());
        }

        // packing
        PackingPanel.Instance.Serialize(s);

        s.EndGroup();
    }

    /// <summary>
    /// Saves whether a PathMovement was running and the custom path commands it relies on. When
    /// loading, the current movement is destroyed, the custom commands are replayed to rebuild the
    /// paths and settings, and only then is a new PathMovement added and filled from the save.
    /// </summary>
    IEnumerator SerializeMovement(Serializer s) {
        s.BeginGroup("mov");
        PathMovement m = GetComponent<PathMovement>();

        // The presence of the component is the travelling flag.
        bool active = m != null;
        s.Serialize("active", ref active);
        s.Serialize("lastCustomPathCommands", ref lastCustomPathCommands);
        if(s.IsLoading) {
            if(m != null)
                Destroy(m);

            // restore the paths the movement runs on
            yield return ProcessSerializedCommands(lastCustomPathCommands.Split('\n'));
            // The new component is added only when the save had one; m stays null otherwise and
            // the block below is skipped.
            if(active)
                m = gameObject.AddComponent<PathMovement>();
        }

        if(active) {
            m.Serialize(s);
        }

        s.EndGroup();
    }

    /// <summary>
    /// Runs before any command can arrive: picks the first layout, hides its attribution, the
    /// settings view and the settings button, and registers the command table, which must exist
    /// before Enter starts the story.
    /// </summary>
    void Awake() {
        storyLayout = layouts[0];
        storyLayout.contentManager.enabled = false;
        storyLayout.attribution.ToggleActive(false);

        settingsView.HideNow();
        settingsButton.Hide();

        InitMap();
        RegisterCommands();

        // Every layout starts invisible and non-interactive; the tween callbacks all write to
        // storyLayout, so a tween only affects the layout that is current when it ticks.
        foreach(StoryLayout layout in layouts) {
            layout.visibilityTween = new FloatTween();
            layout.visibilityTween.OnChange += TravelStoryViewVisibilityTween_OnChange;
            layout.canvasGroup.alpha = 0;
            layout.canvasGroup.interactable = false;
            layout.canvasGroup.blocksRaycasts = false;

            layout.backgroundTween.OnChange += ChangeTravelStoryViewBackground;
            layout.backgroundTween.OnComplete += CompleteTravelStoryViewBackground;
            layout.backgroundFaderTween.OnChange += ChangeStoryViewBackgroundFader;
            layout.backgroundOffsetTween.OnChange += ChangeTravelStoryViewOffset;
            layout.resourcesBackgroundTween.OnChange += ChangeResourcesBackground;
        }

        // After both SetAsFirstSibling calls the trip marker is child 0 and the normal marker
        // child 1, both beneath any later map UI; bubble labels are inserted right after the
        // normal marker's index.
        playerLocationIndicator = Instantiate(Prefabs.Instance.playerLocationIndicatorPrefab);
        playerLocationIndicator.transform.SetParent(mapUICanvas, false);
        playerLocationIndicator.name = PLAYER_LOCATION_INDICATOR_NAME;
        playerLocationIndicator.transform.SetAsFirstSibling();

        playerLocationIndicator_Trip = Instantiate(Prefabs.Instance.playerLocationIndicatorPrefab_Trip);
        playerLocationIndicator_Trip.transform.SetParent(mapUICanvas, false);
        playerLocationIndicator_Trip.name = "[Player.Trip]";
        playerLocationIndicator_Trip.transform.SetAsFirstSibling();
    }

    /// <summary>
    /// The tweens have no driver of their own; Update advances only the current layout's tweens, so
    /// a layout switched away from stops animating. The zoom animation runs only while the
    /// background is at least partly visible.
    /// </summary>
    void Update() {
        if(storyLayout.visibilityTween.tweening) {
            storyLayout.visibilityTween.Loop();
        }
        if(storyLayout.backgroundTween.tweening) {
            storyLayout.backgroundTween.Loop();
        }
        if(storyLayout.backgroundFaderTween.tweening) {
            storyLayout.backgroundFaderTween.Loop();
        }
        if(storyLayout.backgroundOffsetTween.tweening) {
            storyLayout.backgroundOffsetTween.Loop();
        }
        if(storyLayout.resourcesBackgroundTween.tweening) {
            storyLayout.resourcesBackgroundTween.Loop();
        }
        if(storyLayout.backgroundCanvasGroup.alpha > 0) {
            UpdateStoryBackgroundAnimation();
        }

        skipPressedThisFrame = WanderlustInput.SkipButtonPressed;
    }

    /// <summary>
    /// An unknown id shows no button but still replaces the stored divert.
    /// </summary>
    void ShowSpecialButton(string id, string divert) {
        if(id == "map-zoom-in") {
            specialButton_mapZoomIn.SetActive(true);
        }
        else if(id == "map-zoom-out") {
            specialButton_mapZoomOut.SetActive(true);
        }
        else {
            Debug.LogError("Invalid special button id: " + id);
        }
        specialButtonDivert = divert;
    }

    void HideSpecialButtons() {
        specialButton_mapZoomIn.SetActive(false);
        specialButton_mapZoomOut.SetActive(false);
    }

    /// <summary>
    /// Fades all choice groups and jumps the story to the stored divert; AdvanceStory stops this
    /// component's coroutines and restarts OnAdvanceStory from there.
    /// </summary>
    public void OnSpecialButtonPressed() {
        MakeChoice(null);
        AdvanceStory(specialButtonDivert);
    }

    /// <summary>
    /// Scale is the curve's value at the seconds since backgroundChangedTime; for example, 0.5 s
    /// after a change the image is scaled uniformly by the curve's value at 0.5.
    /// </summary>
    void UpdateStoryBackgroundAnimation() {
        if(currentAnim == BackgroundAnim.Default || currentAnim == BackgroundAnim.ZoomOut) {
            float time = Time.time - backgroundChangedTime;
            float s = bkgImageAnimationCurve.Evaluate(time);
            storyLayout.backgroundCanvasGroup.transform.localScale = new Vector3(s, s, s);
        }
        else if(currentAnim == BackgroundAnim.None) {
            storyLayout.backgroundCanvasGroup.transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Dictionary.Add throws on a repeated name, so each command can be registered only once.
    /// </summary>
    private void RegisterCommand(string command, CommandDelegate cmd, string warning = null) {
        registeredCommands.Add(command, cmd);
        if (warning != null) {
            registeredCommandsWarnings.Add(command, warning);
        }
    }

    /// <summary>
    /// Runs one command line as part of a coroutine. A leading '!' sends the rest to the player
    /// state as an event. Otherwise the lower-cased first word is looked up in the command table
    /// and its handler is stepped inline so its yields pass through to the caller; with no handler,
    /// the line calls an Ink external function or ink function of that exact name with typed
    /// arguments, and any exception there is logged rather than thrown.
    /// </summary>
    public IEnumerator ParseAndRunCommand(string command) {
        if (command.Trim().StartsWith("!")) {
            Player.Instance.playerState.ExecuteStateEvent(command.Substring(1).Trim());
            yield break;
        }

        IEnumerable<string> rawWords = Regex.Matches(command, @"\""(\""\""|[^\""])+\""|[^ ]+", RegexOptions.IgnorePatternWhitespace).Cast<Match>().Select(m => m.Value);
        string[] words = rawWords.Select(m => m.StartsWith("\"") ? m.Substring(1, m.Length-2).Replace("\"\"", "\"") : m).ToArray();

        // Only a line without any non-space character gives zero tokens.
        if(words.Length == 0) {
            Debug.LogError(">>> used improperly - no command");
            yield break;
        }

        string firstWord = words[0].Trim().ToLower();
        CommandDelegate value = null;
        if(registeredCommands.TryGetValue(firstWord, out value)) {
            Debug.Log("Command: " + command);
            // Set only for registered commands and before the handler starts, so the handler can
            // store its own text for replay.
            lastCommand = command.Trim();
            string warning = null;
            if(registeredCommandsWarnings.TryGetValue(firstWord, out warning)) {
                Debug.LogWarning(warning);
            }
            // Stepping the enumerator here instead of starting a new coroutine keeps the command's
            // waits inside the caller's coroutine, so the caller resumes only when the command is
            // done.
            IEnumerator enumerator = value(words);
            while(enumerator.MoveNext()) {
                yield return enumerator.Current;
            }
        } else {
            try {
                //custom functions in ink
                IEnumerable<string> rawArgs = Regex.Matches(command, @"\""(\""\""|[^\""])+\""|[^ ]+", RegexOptions.IgnorePatternWhitespace).Cast<Match>().Select(m => m.Value);
                // This tokenizer keeps the outer quotes so the loop below can tell strings from
                // numbers; doubled quotes are still collapsed.
                string[] args = rawArgs.Select(m => m.StartsWith("\"") ? m.Replace("\"\"", "\"") : m).ToArray();
                // Arguments are typed by form: a quoted word becomes a string, a word containing
                // '.' a float in invariant culture, and anything else goes through int.Parse,
                // which throws into the catch if it isn't a whole number. For example, foo 2 1.5
                // "a b" passes 2, 1.5f and "a b".
                object[] outputArgs = new object[args.Length - 1];
                for(int i = 1; i < args.Length; i++) {
                    string s = args[i];
                    if(s.StartsWith("\"")) {
                        outputArgs[i - 1] = s.Substring(1, s.Length - 2);
                    } else if(s.Contains(".")) {
                        outputArgs[i - 1] = float.Parse(s, CultureInfo.InvariantCulture);
                    } else {
                        outputArgs[i - 1] = int.Parse(s);
                    }
                }

                Debug.Log("Command: " + command);

                Ink.Runtime.Story.ExternalFunction externalFunction = null;
                // Bound externals are called directly by their exact, case-sensitive name; other
                // names are evaluated as ink functions.
                if(story._externals.TryGetValue(words[0], out externalFunction)) {
                    externalFunction(outputArgs);
                } else {
                    story.EvaluateFunction(words[0], outputArgs);
                }
            } catch(Exception e) {
                Debug.LogError("Called command: " + command + ". Exception: " + e);
            }
        }
    }

    /*
     Immediate version of method above, used for travel text functions, if-statements etc.
     */
    private void ParseAndRunCommandNow(string command) {
        // Synchronous twin of ParseAndRunCommand for label texts and divert probes: the same
        // parsing and Ink fallback, but a registered handler is stepped once. A handler that
        // finishes without yielding completes normally; one that yields is reported and abandoned,
        // though its code before the first yield has already run. Commands taking more than 0.05 s
        // of real time are logged.
        if(command.Trim().StartsWith("!")) {
            Player.Instance.playerState.ExecuteStateEvent(command.Substring(1).Trim());
            return;
        }

        float startTime = Time.realtimeSinceStartup;

        string[] words = Regex.Matches(command, @"\""(\""\""|[^\""])+\""|[^ ]+", RegexOptions.IgnorePatternWhitespace)
            .Cast<Match>()
            .Select(m => m.Value)
            .Select(m => m.StartsWith("\"") ? m.Substring(1, m.Length - 2).Replace("\"\"", "\"") : m)
            .ToArray();

        if(words.Length == 0) {
            Debug.LogError(">>> used improperly - no command");
            return;
        }

        string firstWord = words[0].Trim().ToLower();
        CommandDelegate value = null;
        if(registeredCommands.TryGetValue(firstWord, out value)) {
            Debug.Log("Command: " + command);
            lastCommand = command.Trim();
            string warning = null;
            if(registeredCommandsWarnings.TryGetValue(firstWord, out warning)) {
                Debug.LogWarning(warning);
            }

            IEnumerator enumerator = value(words);
            // MoveNext returning true means the handler wants to wait, which this synchronous path
            // can't do; 'wait 2', for example, ends up here.
            if(enumerator.MoveNext()) {
                Debug.LogError("Delayed command used in improper context (like traveltext or choice hub): " + command);
                return;
            }

        } else {
            try {
                //custom functions in ink
                string[] args = Regex.Matches(command, @"\""(\""\""|[^\""])+\""|[^ ]+", RegexOptions.IgnorePatternWhitespace)
                    .Cast<Match>()
                    .Select(m => m.Value)
                    .Select(m => m.StartsWith("\"") ? m.Replace("\"\"", "\"") : m)
                    .ToArray();

                object[] outputArgs = new object[args.Length - 1];
                for(int i = 1; i < args.Length; i++) {
                    string s = args[i];
                    if(s.StartsWith("\"")) {
                        outputArgs[i - 1] = s.Substring(1, s.Length - 2);
                    } else if(s.Contains(".")) {
                        outputArgs[i - 1] = float.Parse(s, CultureInfo.InvariantCulture);
                    } else {
                        outputArgs[i - 1] = int.Parse(s);
                    }
                }

                Debug.Log("Command: " + command);

                Ink.Runtime.Story.ExternalFunction externalFunction = null;
                if(story._externals.TryGetValue(words[0], out externalFunction)) {
                    externalFunction(outputArgs);
                } else {
                    story.EvaluateFunction(words[0], outputArgs);
                }
            } catch(Exception e) {
                Debug.LogError("Called command: " + command + ". Exception: " + e);
            }
        }

        float endTime = Time.realtimeSinceStartup;

        if(endTime - startTime > 0.05f) {
            Debug.LogWarning(command + " executed in " + (endTime - startTime) + "s.");
        }
    }

    /// <summary>
    /// Caches the globe singleton and its camera; Awake and Enter both call it.
    /// </summary>
    void InitMap() {
        map = WorldMapGlobe.instance;
        worldCamera = map.mainCamera;
        map.monitorInactiveTiles = true;
    }

    /// <summary>
    /// Draws a route through the given points with currentLineSettings and stores it in Paths under
    /// name, replacing any earlier entry without destroying that entry's object, which is why
    /// showpath hides the old route first. A single point also gets a map marker.
    /// </summary>
    public void ShowPath(string name, List<Vector2> latlon) {
        LatLon[] latlons = latlon.Select(x => (LatLon)x).ToArray();
        map.CheckMarkersLayer();
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(map.markersLayer.transform, false);
        RouteAnimator anim = obj.AddComponent<RouteAnimator>();
        anim.SetStyle(this.currentLineSettings.style);
        anim.color = this.currentLineSettings.color;
        anim.lineWidth = this.currentLineSettings.width;
        anim.arcElevation = this.currentLineSettings.arcElevation;
        anim.duration = this.currentLineSettings.duration;
        anim.SetVertices(latlons);
        PathDesc desc = new PathDesc(this.currentLineSettings, latlons, anim.gameObject);
        Paths[name] = desc;

        if(latlons.Length == 1) {
            ShowMarker(name, latlons[0]);
        }
    }

    /// <summary>
    /// Same as the list overload but takes the points from a MapPath, optionally reversed, and the
    /// style from settings, and returns the new PathDesc so labels can link to it.
    /// </summary>
    public PathDesc ShowPath(string name, MapPath mapPath, LineSettings settings, bool reversed = false) {
        LatLon[] latlons = mapPath.GetLatLonPositions();
        if(reversed) {
            latlons = latlons.Reverse().ToArray();
        }
        map.CheckMarkersLayer();
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(map.markersLayer.transform, false);
        RouteAnimator anim = obj.AddComponent<RouteAnimator>();
        anim.SetStyle(settings.style);
        anim.color = settings.color;
        anim.lineWidth = settings.width;
        anim.arcElevation = settings.arcElevation;
        anim.duration = settings.duration;
        anim.SetVertices(latlons);
        PathDesc desc = new PathDesc(settings, latlons, anim.gameObject);
        Paths[name] = desc;
        if(latlons.Length == 1) {
            ShowMarker(name, latlons[0]);
        }
        return desc;
    }

    /// <summary>
    /// Adds an empty GameObject with this name as a globe marker at the sphere point for latlon.
    /// </summary>
    public void ShowMarker(string name, Vector2 latlon) {
        map.AddMarker(new GameObject(name), Conversion.GetSpherePointFromLatLon(latlon));
    }

    /// <summary>
    /// Places the markers with their Vector2 lat/lon initialiser.
    /// </summary>
    public void SetPlayerLocation(Vector2 loc, bool trip, bool visible) {
        SetPlayerLocation(loc, trip, visible, indicator => { indicator.Init(loc); });
    }

    /// <summary>
    /// Same, but the markers are initialised from the given 3D point while playerLocation still
    /// gets the 2D value.
    /// </summary>
    public void SetPlayerLocation(Vector2 loc, Vector3 loc3, bool trip, bool visible) {
        SetPlayerLocation(loc, trip, visible, indicator => { indicator.Init(loc3); });
    }

    /// <summary>
    /// playerLocation always takes loc; marker placement and visibility are left alone while a
    /// movement has lockCamera set. Otherwise visible with trip shows only the trip marker, visible
    /// without trip only the normal one, and not visible hides both.
    /// </summary>
    private void SetPlayerLocation(Vector2 loc, bool trip, bool visible, Action<MapAttacher> indicatorInitializer) {
        PathMovement mov = GetComponent<PathMovement>();
        this.playerLocation = loc;
        // for locking camera movement when traveling
        if(!(mov && mov.lockCamera)) {
            indicatorInitializer(this.playerLocationIndicator);
            indicatorInitializer(this.playerLocationIndicator_Trip);
            playerLocationIndicator.gameObject.SetActive(!trip && visible);
            playerLocationIndicator_Trip.gameObject.SetActive(trip && visible);
        }
    }

    /// <summary>
    /// Places a label at fraction perc along a known path; an unknown path name is ignored without
    /// a log, and the text is never a header here.
    /// </summary>
    public void ShowPathDescription(string pathName, float perc, string text, string choiceGroupId = null, bool showInTravel = false) {
        if(!Paths.ContainsKey(pathName))
            return;

        Vector2 locationOfInterest = Paths[pathName].GetPositionOnPath(perc);
        ShowPathDescription(pathName, locationOfInterest, text, choiceGroupId, showInTravel, false);
    }

    /// <summary>
    /// Shows every text of a scene MapPathLabel at its position. When the id isn't in Paths yet, a
    /// single-point entry without a GameObject is made, which also replaces currentLineSettings.
    /// The label position is cached in locationDict so '@' names find it, and each text is shown
    /// with the label's own settings, forced to be non-immediate.
    /// </summary>
    public void ShowPathDescription(string choiceGroupId, MapPathLabel label, DescSettings settings, PathDesc pathDesc) {
        if(!Paths.ContainsKey(choiceGroupId)) {
            Debug.Log("Creating virtual path container: " + choiceGroupId);
            var p = new LineSettings { color = label.color };
            currentLineSettings = p;
            PathDesc desc = new PathDesc(p, new LatLon[] { label.position.latlon }, null);
            Paths.Add(choiceGroupId, desc);
        }
        locationDict[choiceGroupId] = label.GetLatLon();
        for(int i = 0; i < label.texts.Length; i++) {
            currentDescSettings = label.settings;
            currentDescSettings.immediate = false;
            string text = label.texts[i].text;
            // Text beginning with '->' names an ink divert; GetTextFromDivert runs it with the
            // story state put back afterwards, and its text replaces the label text, with null
            // treated as empty.
            if(text.StartsWith("->")) {
                string id = text.Substring(2).Trim();
                text = GetTextFromDivert(id, true);
                text = text?.Trim(' ', '\n') ?? "";
            }
            if(text == "")
                continue;

            // Each line becomes its own element; since all lines share the label's position they
            // stack in one widget. Only the first text entry binds the choice group id, so later
            // texts don't register the map choice again.
            string[] texts = text.Split('\n');
            
            foreach(string t in texts) {
                // A literal backslash-n written in the text becomes a real line break inside the
                // element.
                string lineText = t.Replace("\\n", "\n");
                DescriptionWidget w = ShowPathDescription(choiceGroupId, label.GetLatLon(), lineText, i == 0 ? choiceGroupId : null, label.texts[i].showInTravel, label.texts[i].header, label.texts[i].icon);
                w.myPathDesc = pathDesc;
            }
        }
    }

    /// <summary>
    /// Appends a plain text element to the widget bound to choiceGroupId, then moves that group's
    /// choice container to the sibling slot right after the widget and attaches it at the widget's
    /// lower centre. choiceContainerViews must already hold the same id.
    /// </summary>
    public void AddPathDescription(string choiceGroupId, string text) {
        if(!DescriptionWidgets.ContainsKey(choiceGroupId)) {
            Debug.LogWarning("Unknown label id used in addlabel: " + choiceGroupId);
            return;
        }
        DescriptionWidget widget = DescriptionWidgets[choiceGroupId];
        Transform sample = null;
        if(widget.style == EDescStyle.bubble) {
            sample = Prefabs.Instance.descriptionWidgetElementPrefab;
        } else if(widget.style == EDescStyle.mappin || widget.style == EDescStyle.mappin_endroute) {
            sample = Prefabs.Instance.mappinWidgetElementPrefab;
        }

        Transform element = Instantiate(sample);
        element.name = text;
        element.GetComponentInChildren<TextMeshProUGUI>().text = text;
        element.transform.SetParent(widget.transform, false);

        DescriptionWidgets[choiceGroupId] = widget;
        // The container takes the widget's parent and the next sibling index, so it draws just
        // above the widget.
        int siblingIndex = widget.transform.GetSiblingIndex();
        Component choiceGroup = Main.Instance.gameState.choiceContainerViews[choiceGroupId];
        choiceGroup.transform.SetParent(widget.transform.parent, false);
        choiceGroup.transform.SetSiblingIndex(siblingIndex + 1);
        UIAttacher attacher = choiceGroup.GetComponent<UIAttacher>();
        attacher.anchor = TextAnchor.LowerCenter;
        attacher.attach = (RectTransform)widget.transform;
    }

    /// <summary>
    /// Registers the group for travel toggling and hides it at once if a movement is running now.
    /// </summary>
    private void HideComponentInTravel(CanvasGroup cg) {
        if(!cg)
            return;
        hideInTravel.Add(cg);
        if(GetComponent<PathMovement>()) {
            cg.alpha = 0;
        }
    }

    /// <summary>
    /// Same for GameObjects, which are deactivated rather than faded.
    /// </summary>
    private void HideObjectInTravel(GameObject obj) {
        if(!obj)
            return;
        hideInTravel_objs.Add(obj);
        if(GetComponent<PathMovement>()) {
            obj.SetActive(false);
        }
    }

    /// <summary>
    /// Switches every registered item: description widgets use HideFast and Show, other canvas
    /// groups go to alpha 0 or 1, and objects are inactive during travel and active otherwise.
    /// </summary>
    public void SetStateOfComponentsInTravel(bool isTravel) {
        foreach(CanvasGroup cg in hideInTravel) {
            if(cg != null) {
                DescriptionWidget desc = cg.GetComponent<DescriptionWidget>();
                if(desc) {
                    if(isTravel)
                        desc.HideFast();
                    else
                        desc.Show();
                } else {
                    cg.alpha = isTravel ? 0 : 1;
                }
            }
        }
        foreach(GameObject g in hideInTravel_objs) {
            if(g != null) {
                g.SetActive(!isTravel ? true : false);
            }
        }
    }

    /// <summary>
    /// Adds a text element at pos on pathName and returns the widget holding it. A widget on the
    /// same path at exactly the same position is reused; otherwise a new widget is made from
    /// currentDescSettings and laid out by its alignment. When choiceGroupId is given, the widget
    /// becomes that group's anchor and a map choice. Returns null for an unknown path.
    /// </summary>
    public DescriptionWidget ShowPathDescription(string pathName, Vector2 pos, string text, string choiceGroupId = null, bool showInTravel = false, bool header = false, Sprite icon = null) {
        if(!Paths.ContainsKey(pathName)) {
            Debug.LogWarning("Unknown path used in showpathdesc: " + pathName);
            return null;
        }

        DescriptionWidget widget = null;
        Transform element = null;

        PathDesc desc = Paths[pathName];
        for(int i = 0; i < desc.widgets.Count; i++) {
            // Positions are compared with Vector2 equality, so two labels meant for one spot must
            // give exactly the same coordinates to share a widget.
            if(desc.widgets[i] && desc.widgets[i].latlon == pos) {
                widget = desc.widgets[i];

                Transform sample = null;
                // The element prefab follows the existing widget's style, not currentDescSettings,
                // and the header flag picks the header prefab.
                if(widget.style == EDescStyle.bubble) {
                    sample = header ? Prefabs.Instance.descriptionWidgetHeaderPrefab : Prefabs.Instance.descriptionWidgetElementPrefab;
                } else if(widget.style == EDescStyle.mappin || widget.style == EDescStyle.mappin_endroute) {
                    sample = header ? Prefabs.Instance.mappinWidgetHeaderPrefab : Prefabs.Instance.mappinWidgetElementPrefab;
                }

                element = Instantiate(sample);
                element.name = text;
                element.GetComponentInChildren<TextMeshProUGUI>().text = text;
                element.transform.SetParent(widget.textParent, false);
                // Elements with an icon slot show the sprite, and the slot is hidden when no icon
                // is given.
                if(element.GetComponentInChildren<Image>()) {
                    element.GetComponentInChildren<Image>().sprite = icon;
                    if(icon == null)
                        element.GetComponentInChildren<Image>().gameObject.SetActive(false);
                }
                break;
            }
        }

        if(widget == null) {
            DescriptionWidget widgetSample = null;
            Transform elementSample = null;
            if(currentDescSettings.style == EDescStyle.bubble) {
                widgetSample = Prefabs.Instance.descriptionWidgetPrefab;
                elementSample = header ? Prefabs.Instance.descriptionWidgetHeaderPrefab : Prefabs.Instance.descriptionWidgetElementPrefab;
            } else if(currentDescSettings.style == EDescStyle.mappin || currentDescSettings.style == EDescStyle.mappin_endroute) {
                widgetSample = currentDescSettings.style == EDescStyle.mappin ? Prefabs.Instance.mappinWidgetPrefab : Prefabs.Instance.mappinWidgetEndRoutePrefab;
                elementSample = header ? Prefabs.Instance.mappinWidgetHeaderPrefab : Prefabs.Instance.mappinWidgetElementPrefab;
            }

            widget = Instantiate(widgetSample);
            widget.name = "#" + text;
            widget.transform.SetParent(mapUICanvas, false);
            // Bubbles go right after the normal player marker and mappins at index 0, beneath
            // everything else on the map canvas.
            widget.transform.SetSiblingIndex(currentDescSettings.style == EDescStyle.bubble ? playerLocationIndicator.transform.GetSiblingIndex() + 1 : 0);

            VerticalLayoutGroup widgetLayoutGroup = widget.GetComponent<VerticalLayoutGroup>();
            // Padding, spacing and the attacher's vertical offset are copied before the layout may
            // be replaced, so a horizontal layout keeps the same spacing and the offset can be
            // turned sideways.
            RectOffset originalPadding = new RectOffset(widgetLayoutGroup.padding.left, widgetLayoutGroup.padding.right, widgetLayoutGroup.padding.top, widgetLayoutGroup.padding.bottom);
            float widgetSpacing = widgetLayoutGroup.spacing;
            MapAttacher attacher = widget.GetComponent<MapAttacher>();
            float defaultWidgetOffset = attacher.offset.y;
            RectTransform contentTransform = widget.transform as RectTransform;

            if(widget.textParent != widget.transform) {
                widget.textParent.GetComponent<LayoutGroup>().padding = currentDescSettings.textOffset;
            }

            // bottom keeps the vertical layout; right and left replace it with a horizontal one
            // and put the sideways offset and pivot on the matching edge, with left also moving
            // the text first; top keeps the vertical layout but anchors to its lower edge and
            // moves the text first. For example, a default offset of 30 becomes (-30, 0) for right
            // and (30, 0) for left.
            switch(currentDescSettings.textAlignment) {
                case DescriptionWidget.TextAlignment.bottom:
                    widgetLayoutGroup.padding = originalPadding;
                    break;
                case DescriptionWidget.TextAlignment.right:
                    // DestroyImmediate is needed because a GameObject can't hold two layout
                    // groups, and a plain Destroy would only remove this one at the end of the
                    // frame, after AddComponent.
                    DestroyImmediate(widgetLayoutGroup);
                    HorizontalLayoutGroup horizontalWidgetLayoutGroup = widget.gameObject.AddComponent<HorizontalLayoutGroup>();
                    horizontalWidgetLayoutGroup.childForceExpandHeight = false;
                    horizontalWidgetLayoutGroup.childForceExpandWidth = false;
                    horizontalWidgetLayoutGroup.childControlHeight = true;
                    horizontalWidgetLayoutGroup.childControlWidth = true;
                    horizontalWidgetLayoutGroup.spacing = widgetSpacing;
                    horizontalWidgetLayoutGroup.padding = originalPadding;
                    horizontalWidgetLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
                    attacher.offset = new Vector2(-defaultWidgetOffset, 0);
                    contentTransform.pivot = new Vector2(0, .5f);
                    break;
                case DescriptionWidget.TextAlignment.left:
                    DestroyImmediate(widgetLayoutGroup);
                    HorizontalLayoutGroup horizontalReversedWidgetLayoutGroup = widget.gameObject.AddComponent<HorizontalLayoutGroup>();
                    horizontalReversedWidgetLayoutGroup.childForceExpandHeight = false;
                    horizontalReversedWidgetLayoutGroup.childForceExpandWidth = false;
                    horizontalReversedWidgetLayoutGroup.childControlHeight = true;
                    horizontalReversedWidgetLayoutGroup.childControlWidth = true;
                    horizontalReversedWidgetLayoutGroup.spacing = widgetSpacing;
                    horizontalReversedWidgetLayoutGroup.padding = originalPadding;
                    horizontalReversedWidgetLayoutGroup.childAlignment = TextAnchor.MiddleRight;
                    attacher.offset = new Vector2(defaultWidgetOffset, 0);
                    contentTransform.pivot = new Vector2(1, .5f);
                    
                    widget.textParent.SetSiblingIndex(0);
                    break;
                case DescriptionWidget.TextAlignment.top:
                    
                    widgetLayoutGroup.childAlignment = TextAnchor.LowerCenter;
                    attacher.offset = new Vector2(0, -defaultWidgetOffset);
                    contentTransform.pivot = new Vector2(.5f, 0);
                    widget.textParent.SetSiblingIndex(0);
                    widgetLayoutGroup.padding = originalPadding;
                    break;
            }
            
            element = Instantiate(elementSample);
            element.name = text;
            element.GetComponentInChildren<TextMeshProUGUI>().text = text;
            element.transform.SetParent(widget.textParent, false);

            if(element.GetComponentInChildren<Image>()) {
                element.GetComponentInChildren<Image>().sprite = icon;
                if(icon == null)
                    element.GetComponentInChildren<Image>().gameObject.SetActive(false);
            }

            // These offsets add to the prefab's own, and the vertical offset applies only on
            // vertical platforms.
            MapAttacher wat = widget.GetComponent<MapAttacher>();
            wat.latLonOffset += currentDescSettings.offsetLatLon;
            wat.offset += currentDescSettings.offsetUI + (WanderlustPlatform.vertical ? currentDescSettings.offsetUIVert : Vector2.zero);
            wat.disableGrayingWithDistance = currentDescSettings.disableGrayingWithDistance;
            widget.Init(desc.settings.color, pos, currentDescSettings.showIfNoChoicesOnScreen, currentDescSettings.immediate);
            Paths[pathName].widgets.Add(widget);
        }
        // Binding the group makes this widget the anchor for that group's choices and, when a map
        // choices manager exists, registers a map choice at pos.
        if(choiceGroupId != null) {
            DescriptionWidgets[choiceGroupId] = widget;
            if(mapChoicesManager) {
                mapChoicesManager.AddMapChoice(pos, choiceGroupId, widget);
            }
        }

        // True during travel when labels aren't meant to show in travel, or when they should
        // appear only after the traveller moves past showInTravelAt.
        bool hideText = (!currentDescSettings.showLabelInTravel || currentDescSettings.showInTravelAt > 0f) && GetComponent<PathMovement>() != null;

        // Elements not flagged for travel are deactivated while travelling and come back through
        // SetStateOfComponentsInTravel.
        if(element && !showInTravel) {
            HideObjectInTravel(element.gameObject);
        }
        if(widget && (!currentDescSettings.showLabelInTravel || hideText)) {
            HideComponentInTravel(widget.GetComponent<CanvasGroup>());
            if(hideText) {
                widget.HideFast();
            }
            // Registers a MovedPast event at showInTravelAt that shows the widget again; without a
            // movement it logs and returns the widget, which is already registered for travel
            // hiding.
            if(currentDescSettings.showInTravelAt > 0f) {
                PathMovement mov = GetComponent<PathMovement>();
                if(!mov) {
                    Debug.LogError("beforedist can be used only during travel");
                    return widget;
                }
                MovementEventData data = new MovementEventData
                {
                    type = MovementEventType.MovedPast,
                    kind = MovementEventKind.standard,
                    floatArg = currentDescSettings.showInTravelAt,
                    action = () => {
                        if(widget)
                            widget.Show();
                    }
                };
                mov.RegisterToEvent(data);
            }
        }
        return widget;
    }

    /// <summary>
    /// Removes a route with its labels: destroys its widgets, any bound widgets whose myPathDesc is
    /// this path, and its route object, drops the Paths entry, then despawns every choice container
    /// whose UIAttacher target is now gone. An unknown name does nothing.
    /// </summary>
    public void HidePath(string name) {
        PathDesc desc;
        if(Paths.TryGetValue(name, out desc)) {
            for(int i = desc.widgets.Count - 1; i >= 0; i--) {
                if(desc.widgets[i]) {
                    DestroyImmediate(desc.widgets[i].gameObject);
                }
            }
            List<DescriptionWidget> widgetsToRemove = new List<DescriptionWidget>();
            foreach(DescriptionWidget widget in DescriptionWidgets.Values) {
                if(widget.myPathDesc == desc) {
                    widgetsToRemove.Add(widget);
                }
            }
            foreach(DescriptionWidget widget in widgetsToRemove) {
                DestroyImmediate(widget.gameObject);
            }

            if(desc.gameObject) {
                DestroyImmediate(desc.gameObject);
            }
            Paths.Remove(name);

            // Only containers whose attacher target is null or destroyed are despawned; a
            // destroyed Unity object compares equal to null.
            for(int i = choiceContainerViews.Count - 1; i >= 0; i--) {
                ChoiceGroupContainerView container = choiceContainerViews.ElementAt(i).Value;
                UIAttacher attacher = container.GetComponent<UIAttacher>();
                if(attacher && attacher.attach == null) {
                    ObjectPool.Despawn(container.transform);
                }
            }
        }
    }

    /// <summary>
    /// Each HidePath call removes the key it was given, so the loop ends once every route is gone.
    /// </summary>
    void HideAllPaths() {
        while(Paths.Count > 0) {
            HidePath(Paths.First().Key);
        }
    }

    /// <summary>
    /// cmdOpen lower-cases its argument, so only panels registered under lower-case names can be
    /// opened by command.
    /// </summary>
    public void RegisterBasicPanel(BasicPanel panel, string name) {
        basicPanels[name] = panel;
        panel.Hide();
    }

    /// <summary>
    /// Records the current travel text number under mark, replacing any earlier mark of the same
    /// name.
    /// </summary>
    void MarkTravelText(string mark) {
        TravelTextDict[mark] = CurrentTravelTextNumber;
    }

    /// <summary>
    /// Travel texts since the mark, or -1 if it was never set; for example, a mark at 3 read at 7
    /// gives 4.
    /// </summary>
    int TravelTextSince(string mark) {
        int textNum;
        if(TravelTextDict.TryGetValue(mark, out textNum)) {
            return CurrentTravelTextNumber - textNum;
        }
        return -1;
    }
    
    /// <summary>
    /// Binds the C# functions that ink may call; Enter runs this on each new Story before the first
    /// Continue. Distances from PathMovement are divided by 1000 for ink, the same factor
    /// 'forward:' in changemove multiplies by. pathTotalLength, pathLength, currentPathDuration and
    /// pathTextsLeft read the movement without a null check; currentPathLoc returns 0 without one.
    /// </summary>
    void BindInkFunctions() {
        story.BindExternalFunction("isUnity", delegate { return (object)true; });
        story.BindExternalFunction("pathLoc", (string loc) => {
            return ParseTextLocation(loc).dist / 1000f;
        });
        story.BindExternalFunction("pathTotalLength", () => {
            PathMovement mov = GetComponent<PathMovement>();
            return mov.path.length / 1000f;
        });
        story.BindExternalFunction("pathLength", () => {
            PathMovement mov = GetComponent<PathMovement>();
            return (mov.path.GetDistanceOnPath(mov.to) - mov.path.GetDistanceOnPath(mov.from)) / 1000f;
        });
        story.BindExternalFunction("currentPathLoc", () => {
            PathMovement mov = GetComponent<PathMovement>();
            if(mov == null) {
                return (object)0f;
            }
            return mov.CurrentDist / 1000f;
        });
        story.BindExternalFunction("currentPathDuration", () => {
            PathMovement mov = GetComponent<PathMovement>();
            return mov.duration;
        });
        story.BindExternalFunction("pathTextsLeft", () => {
            PathMovement mov = GetComponent<PathMovement>();
            return mov.GetTextsLeft();
        });
        // Starts the command as its own coroutine and returns at once, so ink continues before a
        // waiting command finishes.
        story.BindExternalFunction("cmd", (string cmd) => {
            StartCoroutine(ParseAndRunCommand(cmd));
        });

        story.BindExternalFunction("SetTravelTextUpdateInterval", (float interval) => {
            PathMovement.travelTextUpdateInterval = interval;
        });
        story.BindExternalFunction("TRAVELTEXT_SINCE", (string v) => {
            return TravelTextSince(v);
        });
        story.BindExternalFunction("TRAVELTEXT_MARK", (string v) => {
            MarkTravelText(v);
        });

        // Ends the whole game with no end text, going to the given screen and deleting the save if
        // asked; when screen isn't null, no end chevron is shown.
        story.BindExternalFunction("END-GAME-FAST", (string screen, bool delSave) => {
            EndGame("", true, screen, delSave);
        });

        story.BindExternalFunction("END-GAME", (string text) => {
            EndGame(text, true);
        });

        // When the chosen story is the initial one and the pack completes with it, this ends the
        // whole game and deletes the save; otherwise it ends only this story, and _EndGame then
        // loads the initial story.
        story.BindExternalFunction("END-STORY", (string text) => {
            if(InitializerData.Instance.chosenStoryId == InitializerData.Instance.initialStoryId && InitializerData.GetCurrentPack().completeWithInitialStory) {
                EndGame(text, true, null, true);
            } else {
                EndGame(text, false);
            }
        });

        story.BindExternalFunction("unlockstory", (string storyId) => {
            if(!InitializerData.Instance.unlockedStories.Contains(storyId)) {
                InitializerData.Instance.unlockedStories.Add(storyId);
            }
        });

        story.BindExternalFunction("EDITOR", () => Application.isEditor);

        story.BindExternalFunction("toTitle", (string s) => {
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(s);
        });

        // Copies the variable's current value into globalInkVariables only if this story declares
        // it; the value then reaches later stories through Enter.
        story.BindExternalFunction("saveVariable", (string s) => {
            if(story.variablesState.Contains(s)) {
                globalInkVariables[s] = story.variablesState[s];
            }
        });

        story.BindExternalFunction("isStoryCompleted", (string s) => {
            return InitializerData.Instance.completedStories.Contains(s);
        });

        story.BindExternalFunction("isStoryUnlocked", (string s) => {
            return InitializerData.Instance.unlockedStories.Contains(s);
        });

        story.BindExternalFunction("getContentCount", () => {
            return storyContentCount;
        });

        story.BindExternalFunction("setProgress", (float f) => {
            Player.Instance.playerState.storyProgress = f;
            return f;
        });
        // Adds amount but caps the result at max; for example, progress 80 plus 30 with max 100
        // stores and returns 100.
        story.BindExternalFunction("addProgress", (float amount, float max) => {
            float res = Mathf.Min(Player.Instance.playerState.storyProgress + amount, max);
            Player.Instance.playerState.storyProgress = res;
            return res;
        });

        story.BindExternalFunction("shortText", () => {
            return WanderlustPlatform.needsShortText;
        });
        
        story.BindExternalFunction("isVert", () => {
            return WanderlustPlatform.vertical;
        });
        
        story.BindExternalFunction("isTouch", () => {
            return WanderlustPlatform.touch;
        });

        story.BindExternalFunction("setSpecialTag", (string s) => {
            Settings.Instance.AddSpecialTag(s, true);
        });
        story.BindExternalFunction("checkSpecialTag", (string s) => {
            return Settings.Instance.specialTags.Contains(s);
        });
        story.BindExternalFunction("SAVE-AND-COPY", (string s) => {
            PlayerSaveManager.SaveAndCopy(s);
        });

        story.BindExternalFunction("getCurrentPlatform", () => {
            return (WanderlustPlatform.currentPlatform).ToString();
        });

        story.BindExternalFunction("getCurrentStore", () => {
            return (WanderlustPlatform.storePlatform).ToString();
        });
    }

    /// <summary>
    /// Current distance along the trip divided by 1000, as ink sees it, or 0 when not travelling.
    /// </summary>
    float GetCurrentPathDistance() {
        PathMovement mov = GetComponent<PathMovement>();
        if(mov == null) {
            return 0f;
        }
        return mov.CurrentDist / 1000f;
    }

    /// <summary>
    /// Starts with the product's default save name.
    /// </summary>
    public override void Enter() {
        Debug.Log("GameState.Enter()");
        Enter(InitializerData.Instance.product.defaultSaveName);
    }

    /// <summary>
    /// Resets the scene and starts a story. Clear stops coroutines and empties state first; the
    /// story id comes from the credits or ad story when one of those is playing, otherwise from the
    /// chosen story. The Story is built, and global variables and bound functions are set up before
    /// any Continue; Enter_ then loads the save and starts the flow.
    /// </summary>
    public void Enter(string profileName) {
        base.Enter();

        FadePanel.Instance.Show(false);
        allowFadeOut = false;

        PackingPanel.Instance.Reset();

        Clear();
        UpdateContent();
        storyLayout.contentManager.enabled = true;
        storyBlockedByUI = false;

        settingsButton.FadeIn();
        storyLayout.backgroundCanvasGroup.alpha = 0f;
        if(storyLayout.backgroundCanvasGroup_extra_iphone) {
            storyLayout.backgroundCanvasGroup_extra_iphone.alpha = 0f;
        }
        printAllAtOnce = true;

        string storyId = Main.Instance.playingSpecialStory == SpecialStory.Credits ? InitializerData.Instance.product.stories.creditsStory :
            Main.Instance.playingSpecialStory == SpecialStory.Ad ? InitializerData.Instance.product.stories.adStory :
            InitializerData.Instance.chosenStoryId;
        
        InitializerData.Instance.SetupInk(storyId);

        if(storyJSON == null) {
            Debug.LogError("No story JSON to play.");
            enabled = false;
            return;
        }
        story = new Story(storyJSON.text);

        // Restore var values:
        foreach(KeyValuePair<string, object> entry in globalInkVariables) {
            // Only variables the new story declares get a value; the others stay in the dictionary
            // for later stories.
            if(story.variablesState.Contains(entry.Key)) {
                Debug.Log("Setting " + entry.Key);
                story.variablesState[entry.Key] = entry.Value;
            }
        }
        string vars = "Global ink variables @ gamestate.enter: ";
        for(int i = 0; i < globalInkVariables.Count; i++) {
            if(globalInkVariables.ElementAt(i).Key != null) {
                if(globalInkVariables.ElementAt(i).Value != null)
                    vars += globalInkVariables.ElementAt(i).Key + "=" + globalInkVariables.ElementAt(i).Value.ToString() + "; ";
            }
        }
        Debug.Log(vars);

        BindInkFunctions();
        Player.Instance.BindInkFunctions(story);
        // Rechecks achievement variables whenever that ink variable changes.
        story.ObserveVariable("memoriesThailand", AchievementObserver);

        ShowStoryView();
        InitMap();

        HideTravelStoryViewBackground();
        Player.Instance.SetUILocation("");
        Player.Instance.timeDisplay.Show();

        StartCoroutine(Enter_(profileName));
    }

    void AchievementObserver(string var, object value) {
        Achievements.CheckAchievementVariables(story);
    }

    public bool IsRunningInk {
        get {
            return inkRunningCounter.Count > 0;
        }
    }

    /// <summary>
    /// Finishes entering after a short real-time delay: opens the cloud save where supported, loads
    /// the saved game unless this start came from a load command, and saves when there was no save
    /// or the start came from a load command. After ten end-of-frame waits it scrolls to the
    /// bottom, and it continues the story only when no movement runs or the movement is paused;
    /// otherwise only the fade panel fades out.
    /// </summary>
    IEnumerator Enter_(string profileName) {
        Debug.Log("GameState.Enter_");
        // wait 1 frame if user has pressed back button from credits, so the button doesn't get clicked
        var wait0 = new WaitForSecondsRealtime(0.1f); 
        yield return wait0;

        var waitEOF = new WaitForEndOfFrame(); // just to make sure that initializers run in the main scene
        Debug.Log("GameState.Enter_ after wait");
        if(WanderlustPlatform.supportCloudSave) {
            yield return StartCoroutine(PlayerSaveManager.OpenCloudSave(InitializerData.Instance.product.defaultSaveName));
        }

        // A start caused by a load command skips loading, so the new story doesn't pick up the
        // previous story's save.
        if(Main.Instance.introState.SaveExists && !loadingBecauseOfLoadCommand) {
            yield return StartCoroutine(Main.Instance.LoadGame(LoadingPhase.gamestate, profileName));
        }
        Achievements.CheckAchievementVariables(story);

        if(!Main.Instance.introState.SaveExists || loadingBecauseOfLoadCommand) {
            Main.Instance.SaveGame();
        }

        // Consumed here, so only the first Enter_ after a load command starts fresh.
        loadingBecauseOfLoadCommand = false;

        for(int i = 0; i < 10; i++)
            yield return waitEOF;

        Main.Instance.gameState.storyLayout.contentManager.ForceScrollToBottom(float.MaxValue);
        Main.Instance.gameState.storyLayout.contentManager.UpdateAutoScroll();

        allowFadeOut = true;
        storyLayout.contentManager.StartThread();
        PathMovement mv = this.GetComponent<PathMovement>();
        if(WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.PlaySelectedStoryIgnoringSave) {
            yield return new WaitForSecondsRealtime(2f);

            FadePanel.Instance.Show(false);
        }
        if(mv == null || mv.pausedByScript) {
            StartCoroutine(OnAdvanceStory());
        }
        else 
        {
            FadePanel.Instance.FadeOut(true);
            allowFadeOut = false;
        }
    }

    /// <summary>
    /// Leaves the map clear by hiding every route with its labels.
    /// </summary>
    public override void Exit() {
        Player.Instance.timeDisplay.Hide();
        FadePanel.Instance.Show(false);

        HideAllPaths();
    }

    /// <summary>
    /// Forgets completed and unlocked stories and every carried ink variable.
    /// </summary>
    public void ClearGlobalState() {
        InitializerData.Instance.completedStories.Clear();
        InitializerData.Instance.unlockedStories.Clear();
        globalInkVariables.Clear();
    }

    public void ClearStamps() {
        unlockedStamps.Clear();
    }

    /// <summary>
    /// Stops this component's coroutines first so no running command writes into state while it is
    /// cleared, then empties the counter those stopped runs can no longer release. Removes the
    /// movement, all content, labels, replay lists, travel bookkeeping and the location and path
    /// tables; globalInkVariables and unlockedStamps are kept.
    /// </summary>
    public void Clear() {
        StopAllCoroutines();
        inkRunningCounter.Clear();

        PathMovement pm = GetComponent<PathMovement>();
        if(pm) {
            DestroyImmediate(pm);
        }

        ClearContent();

        lastUICommands.Clear();
        lastRouteCommands.Clear();
        lastLabelCommands.Clear();
        lastAudioCommands.Clear();
        // Forgetting the last background lets the next bkg-show load even the same image.
        lastBackground = "";
        forbidSaving = false;

        foreach(var pair in choiceContainerViews) {
            pair.Value.Clear();
        }

        storyLayout.contentManager.enabled = false;
        settingsButton.Hide();
        settingsView.HideNow();

        hideInTravel.Clear();
        hideInTravel_objs.Clear();
        TravelTextDict.Clear();

        waitForTraveltextList.Clear();

        locationDict.Clear();

        Paths.Clear();
        DescriptionWidgets.Clear();
    }

    /// <summary>
    /// Removes all story output from every layout: destroys the movement and routes, runs
    /// hidelabels with no arguments to completion, which removes every label and clears the label
    /// replay list, destroys every child of each content parent, hides backgrounds and resets each
    /// content manager, then recreates the bottom element for the current layout.
    /// </summary>
    public void ClearContent() {
        PathMovement pm = GetComponent<PathMovement>();
        if(pm) {
            DestroyImmediate(pm);
        }
        HideAllPaths();

        IEnumerator hideLabels = cmdHideLabels(new string[] { });
        // cmdHideLabels never waits, so stepping it to the end here runs it immediately.
        while(hideLabels.MoveNext()) { }

        for(int j=0;j<layouts.Length;j++) {
            for(int i = layouts[j].contentParent.childCount - 1; i >= 0; i--) {
                DestroyImmediate(layouts[j].contentParent.GetChild(i).gameObject);
            }
            layouts[j].backgroundCanvasGroup.alpha = 0;
            if(layouts[j].backgroundCanvasGroup_extra_iphone) {
                layouts[j].backgroundCanvasGroup_extra_iphone.alpha = 0;
            }
            layouts[j].contentManager.Reset();
        }
        
        storyContentCount = 0;
        lastMarginContentCount = 0;
        lastMarginText = "";
        forbidSaving = false;

        UpdateContent();
    }

    public void Restart() {
        UpdateContent();
        settingsView.HideNow();
        storyLayout.contentManager.Reset();
    }

    /// <summary>
    /// The content bottom is created only in an empty content parent; new views are inserted just
    /// above it, so it must exist before CreateContentView, UpdateChoiceGroupViews or
    /// CreateChevronView run.
    /// </summary>
    private void UpdateContent() {
        if(storyLayout.contentParent.childCount == 0) {
            CreateContentBottom();
        }
    }

    public static Vector2 GetLatLonFromString(string s, bool reportWarnings = true) {
        s = s.Trim();

        if(s == "current" || s == "@current") {
            return Main.Instance.gameState.playerLocation;
        }
        if(s == "@from") {
            PathMovement mov = Main.Instance.gameState.GetComponent<PathMovement>();
            return mov.path.GetPositionOnPath(mov.from);
        }
        if(s == "@to") {
            PathMovement mov = Main.Instance.gameState.GetComponent<PathMovement>();
            return mov.path.GetPositionOnPath(mov.to);
        }
        LatLon res;
        if(locationDict.TryGetValue(s, out res)) {
            return res;
        }
        // A missing container key throws, and the catch falls back to a scene object of that name
        // carrying a MapPathLabel, whose position is cached for next time.
        if(s.StartsWith("@")) {
            try {
                return Main.Instance.gameState.choiceContainerViews[s].latlon;
            } catch(Exception) {
                GameObject obj = GameObject.Find(s);
                if(obj == null) {
                    if(reportWarnings) {
                        Debug.LogError("Invalid choice container tag: " + s);
                    }
                    return Vector2.zero;
                }
                MapPathLabel label = obj.GetComponent<MapPathLabel>();
                if(label == null) {
                    if(reportWarnings) {
                        Debug.LogError("Invalid choice container tag: " + s);
                    }
                    return Vector2.zero;
                }
                LatLon value = label.GetLatLon();
                locationDict[s] = value;
                return value;
            }
        }

        // '%0.5,route' gives the point half way along the stored path 'route'.
        if(s.StartsWith("%")) {
            string[] loc2 = s.Split(',');
            float fract = float.Parse(loc2[0].Substring(1));
            return Main.Instance.gameState.Paths[loc2[1]].GetPositionOnPath(fract);
        }

        // With two parts 'a,b' a numeric a gives (a, b), so '48.85,2.35' gives (48.85, 2.35); with
        // three parts the middle one is tried as the number and the first is read second, so
        // 'a,b,c' gives (b, a) and c is ignored. A non-numeric value looks up a city, passing the
        // parts in the opposite order to the colon form.
        if(s.Contains(",")) {
            string[] loc = s.Split(',');
            if(loc.Length >= 2) { // at least latlon coords
                string first = (loc.Length >= 3 ? loc[1] : loc[0]).Trim();
                string second = (loc.Length >= 3 ? loc[0] : loc[1]).Trim();
                float lat, lon;
                if(float.TryParse(first, out lat)) {
                    lon = float.Parse(second);
                    return new Vector2(lat, lon);
                } else {
                    City city = WorldMapGlobe.instance.GetCity(second, first);
                    if(city != null) {
                        return city.latlon;
                    }
                }
            }
        } else {
            string[] loc = s.Split(':');
            if(loc.Length == 2) {
                float lat, lon;
                if(float.TryParse(loc[0], out lat)) {
                    lon = float.Parse(loc[1]);
                    return new Vector2(lat, lon);
                } else {
                    City city = WorldMapGlobe.instance.GetCity(loc[0], loc[1]);
                    if(city != null) {
                        return city.latlon;
                    }
                }
            } else if(loc.Length == 1 && Main.Instance.gameState.Paths.ContainsKey(loc[0])) {
                return Main.Instance.gameState.Paths[loc[0]].latlons[0];
            } else {
                PathMovement mov = Main.Instance.gameState.GetComponent<PathMovement>();
                float percentage = 0f;
                // Last resort: a bare number such as 0.25 is a fraction along the running
                // movement's path.
                if(loc.Length == 1 && mov != null && float.TryParse(s, out percentage)) {
                    return mov.path.GetPositionOnPath(percentage);
                }
            }
        }

        if(reportWarnings) {
            Debug.LogWarning("Location not found: " + s);
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Turns lat/lon into a point on the globe's local sphere, moves it into world space with the
    /// globe transform, then projects it with the world camera.
    /// </summary>
    public static Vector2 LatlonToScreenpos(Vector2 latlon) {
        Vector3 ballPos = Conversion.GetSpherePointFromLatLon(latlon[0], latlon[1], 0f);
        Vector3 spherePos = WPM.WorldMapGlobe.instance.transform.TransformPoint(ballPos);
        return RectTransformUtility.WorldToScreenPoint(Main.Instance.gameState.worldCamera, spherePos);
    }

    /// <summary>
    /// Unprojects the screen point with the world camera, moves it into the globe's local space and
    /// converts it to lat/lon; it reports true in every case.
    /// </summary>
    public static bool ScreenposToLatLon(Vector2 screenPos, out Vector2 latlon) {
        Vector3 point = Main.Instance.gameState.worldCamera.ScreenToWorldPoint(screenPos);
        Vector3 groundPoint = WPM.WorldMapGlobe.instance.transform.InverseTransformPoint(point);

        latlon = Conversion.GetLatLonFromSpherePoint(groundPoint);
        return true;
    }

    /// <summary>
    /// Runs the current line's tags first, each trimmed tag longer than one character as a command,
    /// then treats text after the first '&gt;&gt;&gt;' anywhere in the line as a command and
    /// reports the line as a command through the callback, since an iterator can't have an out
    /// parameter.
    /// </summary>
    IEnumerator ProcessCommands(string content, Action<bool> contentWasCommand) {
        IList<String> tags = story.currentTags;
        foreach(string tagNoTrim in tags) {
            string tag = tagNoTrim.Trim();
            if(tag.Length > 1) {
                IEnumerator enumerator = ParseAndRunCommand(tag);
                while(enumerator.MoveNext()) {
                    yield return enumerator.Current;
                }
            }
        }

        // Code
        int cmdIndex = content.IndexOf(">>>");
        if(cmdIndex >= 0) {
            // Anything before '>>>' is dropped and not shown.
            content = content.Substring(cmdIndex + 3).Trim();
            IEnumerator enumerator = ParseAndRunCommand(content);
            while(enumerator.MoveNext()) {
                yield return enumerator.Current;
            }
            contentWasCommand(true);
        }
    }

    /// <summary>
    /// Synchronous version used while probing diverts; here '&gt;&gt;&gt;' counts only at the start
    /// of the trimmed line, and the return value says whether the line was a command.
    /// </summary>
    bool ProcessCommandsNow(string content) {
        foreach(string tagNoTrim in story.currentTags) {
            string tag = tagNoTrim.Trim();
            if(tag.Length > 1) {
                ParseAndRunCommandNow(tag);
            }
        }

        content = content.Trim();

        // Code
        if(content.StartsWith(">>>")) {
            ParseAndRunCommandNow(content.Substring(3).Trim());
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pause after prev: the larger of the minimum and the length times the per-character interval,
    /// both times twice the paragraph speed, then times 0.25 if prev was skipped or 0.01 for
    /// 'SMALL:' names. For example, with speed 0.5, mult 0.01 and a 200-character paragraph the
    /// pause is 2 s, or 0.5 s if it was skipped.
    /// </summary>
    public float GetTimeBetweenParagraphs(ContentView prev) {
        float timeMult = prev.skipped ? 0.25f : 1f;
        if(prev.name.StartsWith("SMALL:")) {
            timeMult = 0.01f;
        }
        return timeMult * Mathf.Max(intervalAfterParagraphMin * (Settings.Instance.paragraphSpeed * 2),
            prev.content.Length * intervalAfterParagraphMult * (Settings.Instance.paragraphSpeed * 2));
    }

    /// <summary>
    /// True while buffered lines remain or Ink has more.
    /// </summary>
    bool storyCanContinue() {
        return storyBuffer.Count > 0 || story.canContinue;
    }

    /// <summary>
    /// Returns the oldest buffered line before asking Ink, trimmed either way.
    /// </summary>
    string storyContinue() {
        if(storyBuffer.Count > 0) {
            string v = storyBuffer[0];
            storyBuffer.RemoveAt(0);
            return v.Trim();
        }
        else {
            return story.Continue().Trim();
        }
    }

    /// <summary>
    /// Continues the story until it stops for choices or ends. It waits until no other run holds
    /// inkRunningCounter and adds its own entry. For each line it runs tags and commands and shows
    /// non-command text as content views, then it lays out the current choices. Clear, AdvanceStory
    /// and the end-game code clear the counter because a run stopped by StopAllCoroutines never
    /// reaches its own Remove.
    /// </summary>
    IEnumerator OnAdvanceStory() {
        Debug.Log("OnAdvanceStory started");
        var wait = new WaitForEndOfFrame();

        while(inkRunningCounter.Count > 0) {
            yield return wait;
        }

        string currentStackTrace = Environment.StackTrace; // to track functions that leave the counter non-zero
        inkRunningCounter.Add(currentStackTrace);
        Debug.Log("Increased IRC to " + inkRunningCounter.Count);

        ContentView lastCV = null;

        while(storyCanContinue()) {
            lastCV = null;
            // Path before the Continue, so Ink errors can be reported from where to where they
            // arose.
            string originalChoicePath = story.state.currentPathString;

            string content = storyContinue();
            Debug.LogFormat("{1} Ink content: {0}", content, Player.Instance.playerState.GetTimeString());
            LogInkErrors(originalChoicePath, content);
            bool wasCommand = false;
            yield return StartCoroutine(ProcessCommands(content, val => { wasCommand = val; }));

            if(!wasCommand) {
                DecipheredChoiceOrContent parsedContent;
                // Only the margin tag and the content are used here; the output tag the parser
                // finds is not.
                ParseChoiceOrContent(content, out parsedContent);
                
                if(!string.IsNullOrEmpty(parsedContent.marginTag)) {
                    CreateContentView("MARGIN: " + parsedContent.marginTag, false);
                }

                // $VBREAK$ is a line break on vertical platforms and removed elsewhere; each
                // resulting line becomes its own view.
                string[] texts = parsedContent.content.Replace("$VBREAK$", WanderlustPlatform.vertical ? "\n" : "").Split('\n');
                if(storyLayout.contentManager.justLoaded) {
                    storyLayout.contentManager.UpdateAutoScroll(); // to mitigate slow save game loading problem
                }
                foreach(string text in texts) {
                    lastCV = CreateContentView(text, false);
                    // The first shown line lifts the fade panel left by Enter.
                    if(allowFadeOut) {
                        FadePanel.Instance.FadeOut(true);
                        allowFadeOut = false;
                    }
                    // Typing mode waits a frame for layout, scrolls, then waits for this view to
                    // finish typing before the next line.
                    if(!printAllAtOnce) {
                        yield return wait;
                        storyLayout.contentManager.UpdateAutoScroll();
                        while(lastCV && lastCV.isTyping) {
                            yield return wait;
                        }
                    } else if(lastCV) {
                        // Print-all mode blocks the view while the content manager's thread
                        // reveals text, unless the manager ends on a header or first line, and
                        // unblocks it after.
                        lastCV.blocked = true;
                        yield return wait;
                        if(!storyLayout.contentManager.EndsWithHeaderOrFirstLine()) {
                            yield return storyLayout.contentManager.ContinueThread(false);
                        }
                        lastCV.blocked = false;
                    }
                }
            }
        } // end of while loop

        // Reached once no more lines are available; the choices are shown, or the run waits for
        // the last view to finish typing and logs that content ran out.
        if(!story.canContinue) {
            if(allowFadeOut) {
                FadePanel.Instance.FadeOut(true);
                allowFadeOut = false;
            }
            if(story.currentChoices.Count > 0) {
                // A choice set whose first choice starts with '@debug' skips the pause.
                if(!story.currentChoices[0].text.StartsWith("@debug") && !printAllAtOnce)
                    yield return new WaitForSeconds(intervalBeforeChoices * (Settings.Instance.paragraphSpeed * 2));
                string log = "";
                foreach(Choice c in story.currentChoices) {
                    log += c.text + "; ";
                }
                Debug.Log("We have " + story.currentChoices.Count + " choices active: " + log);

                UpdateChoiceGroupViews(story.currentChoices);
                if(!printAllAtOnce)
                    yield return new WaitForSeconds(0.5f * (Settings.Instance.paragraphSpeed * 2));
                else {
                    yield return wait;
                    yield return storyLayout.contentManager.ContinueThread(true);
                }
                yield return wait;
                storyLayout.contentManager.UpdateAutoScroll();

            }
            else {
                yield return wait;
                storyLayout.contentManager.UpdateAutoScroll();
                while(lastCV && lastCV.isTyping) {
                    yield return wait;
                }
                Debug.Log("Out of content");
            }
        }

        Debug.Log("Decreasing IRC from " + inkRunningCounter.Count);
        inkRunningCounter.Remove(currentStackTrace);
    }

    /// <summary>
    /// Ends this story and selects nextStory. Only keys already in globalInkVariables, from
    /// saveVariable or a loaded save, are refreshed from the story, so a variable must be in the
    /// dictionary to be carried on. The story is force-ended, Main's coroutines are stopped, the
    /// counter is cleared and Complete is called.
    /// </summary>
    private void EndGame_Auto(string nextStory) {
        Debug.Log("EndGame_Auto called");
        for(int i = 0; i < globalInkVariables.Count; i++) {
            string key = globalInkVariables.ElementAt(i).Key;
            if(story.variablesState.Contains(key)) {
                globalInkVariables[key] = story.variablesState[key];
            }
        }
        string vars = "Global ink variables @ end game: ";
        for(int i = 0; i < globalInkVariables.Count; i++) {
            if(globalInkVariables.ElementAt(i).Key != null) {
                if(globalInkVariables.ElementAt(i).Value != null)
                    vars += globalInkVariables.ElementAt(i).Key + "=" + globalInkVariables.ElementAt(i).Value.ToString() + "; ";
            }
        }
        Debug.Log(vars);

        InitializerData.Instance.CompleteCurrentStory();

        InitializerData.Instance.chosenStoryId = nextStory;
        Main.Instance.endState.singleStoryEnded = true;
        Main.Instance.storyChooserState.autoMode = true;

        story.state.ForceEnd();
        Main.Instance.StopAllCoroutines();
        inkRunningCounter.Clear();

        Complete();
    }

    /// <summary>
    /// Records the end text and story, reports the finish, and runs _EndGame on Main's coroutine
    /// runner, so the StopAllCoroutines it calls on this component doesn't stop it.
    /// </summary>
    private void EndGame(string text, bool wholeGame, string skipToScreen = null, bool delSave=false) {
        Debug.Log("EndGame called!");
        Player.Instance.playerState.storyProgress = 100f;
        Main.Instance.endState.storyStateText = text;
        Main.Instance.endState.lastStory = InitializerData.Instance.GetCurrentStory();
        Analytics.FinishStory(InitializerData.Instance.GetCurrentStory().id);
        Main.Instance.StartCoroutine(_EndGame(wholeGame, skipToScreen, delSave));
    }

    /// <summary>
    /// Without a skip screen an end-of-story chevron is shown and waited on. A single-story end
    /// fades in and hands over to EndGame_Auto with the initial story, marked as a load so Enter_
    /// starts it fresh. A whole-game end force-ends the story, stops this component's coroutines,
    /// deletes the save if asked and calls Complete.
    /// </summary>
    private IEnumerator _EndGame(bool wholeGame, string skipToScreen = null, bool delSave = false) {
        var wait = new WaitForEndOfFrame();

        if(skipToScreen == null) {
            Debug.Log("EndGame waiting for chevron!");
            ChevronButtonView end = CreateChevronView();
            end.SetChevronType(ChevronType.EndOfStory);
            end.Render();
            yield return wait;
            storyLayout.contentManager.ScrollToBottom(false, 1f);
            storyLayout.contentManager.UpdateAutoScroll();
            while(!chevronButtonClicked) {
                yield return wait;
            }
        }

        // The end panel is shown only when no screen was named to skip to.
        Main.Instance.endState.showEndPanel = skipToScreen == null;
        Main.Instance.introState.skipToScreen = skipToScreen;

        if(!wholeGame) {
            FadePanel.Instance.FadeIn(true);
            while(FadePanel.Instance.IsFading) {
                yield return wait;
            }
            loadingBecauseOfLoadCommand = true;
            EndGame_Auto(InitializerData.Instance.initialStoryId);
            yield break;
        }

        story.state.ForceEnd();

        StopAllCoroutines();
        inkRunningCounter.Clear();
        if(delSave) {
            yield return StartCoroutine(Main.Instance.DestroySave());
        }
        Debug.Log("EndGame completed!");
        Complete();
    }

    private void BlockMovement(bool block) {
        PathMovement mov = GetComponent<PathMovement>();
        if(mov != null) {
            mov.pausedByScript = block;
        }
    }

    public void ChooseChoice(Choice choiceToChoose) {
        if(choiceToChoose != null) {
            lastChosenChoice = choiceToChoose.text;
        }
        story.ChooseChoice(choiceToChoose);

        PathMovement mov = GetComponent<PathMovement>();
        if(!choiceToChoose.text.StartsWith("@debug")) {
            if(mov == null || mov.pausedByScript) {
                Main.Instance.SaveGame();
            }
        }

        hasMadeAChoice = true;
        StartCoroutine(OnAdvanceStory());
    }

    /// <summary>
    /// UI side of a choice, where null means the special button or a divert. It hides special
    /// buttons, restarts the content manager's thread, remembers the clicked group's map position
    /// for the camera when known, delays travel choices and may request a rating. It then fades
    /// every visible choice group, passing the chosen choice only to the group holding it so that
    /// group continues with it.
    /// </summary>
    public void MakeChoice(ChoiceView choiceView) {
        if(choiceView != null) {
            PackingPanel.Instance.Hide(false);
        }
        if(WanderlustPlatform.keyboardControl) {
            KeyboardNavigationManager.Instance.OnChoiceMade();
        }

        HideSpecialButtons();
        storyLayout.contentManager.StartThread();
        storyLayout.contentManager.UpdateTextBuffer();
        if(choiceView != null) {
            storyLayout.contentManager.OnChoiceSelected(true);

            // The position is stored only when the group has a non-zero latlon, zero being the
            // no-position value.
            if(mapChoicesManager.cameraOperator != null && choiceView.choiceGroupView != null && choiceContainerViews.ContainsKey(choiceView.choiceGroupView.choiceGroupId) &&
                choiceContainerViews[choiceView.choiceGroupView.choiceGroupId].latlon != Vector2.zero) {
                mapChoicesManager.cameraOperator.latlonOfLastButtonClicked = choiceContainerViews[choiceView.choiceGroupView.choiceGroupId].latlon;
            }
        }
        PathMovement mov = GetComponent<PathMovement>();
        if(mov) {
            mov.DelayTravelChoices();
        }

        choicesThisSession++;
        // For example, the 16th choice outside travel at progress 45 requests a rating and
        // restarts the count.
        if(choicesThisSession > 15 && mov == null && Player.Instance.playerState.storyProgress > 30f) {
            choicesThisSession = 0;
            PlatformUtilities.RequestRating();
        }

        foreach(KeyValuePair<string, ChoiceGroupContainerView> pair in choiceContainerViews) {
            if(pair.Value.groupView && pair.Value.groupView.gameObject.activeSelf) {
                pair.Value.groupView.StopAllCoroutines();
                if(pair.Value.groupView.choiceViews.Contains(choiceView) && choiceView != null) {
                    pair.Value.groupView.StartCoroutine(pair.Value.groupView.FadeOutAndContinue(choiceView.choice));
                } else {
                    pair.Value.groupView.StartCoroutine(pair.Value.groupView.FadeOutAndContinue(null));
                }
            }
        }
    }

    /// <summary>
    /// Jumps the story to divert: fades the choices, stops this component's coroutines and clears
    /// the counter they would have released, resets the Ink call stack and path, then starts a new
    /// OnAdvanceStory. Any command still waiting on this component, such as a chevron, is dropped.
    /// </summary>
    public void AdvanceStory(string divert) {
        if(story) {
            MakeChoice(null);
            hasMadeAChoice = true;

            StopAllCoroutines();
            inkRunningCounter.Clear();

            story.ResetCallstack();
            story.ChoosePathString(divert, true);

            StartCoroutine(OnAdvanceStory());
        }
    }

    public void ClickChevronButton() {
        PackingPanel.Instance.Hide(false);
        chevronButtonClicked = true;
        Debug.Log("[chevron] clicked");
    }

    /// <summary>
    /// Creates the view for one line of story text and returns it, or null for an empty line or a
    /// repeated margin text. Prefixes pick the prefab: HEADER:, 'STYLE name:', SMALL:, INFO:,
    /// MARGIN: (where 'INV:id' is replaced by the inventory item's name), or the layout's default.
    /// The view is inserted just above the content bottom.
    /// </summary>
    public ContentView CreateContentView(string content, bool instant = false) {
        string originalContent = content;
        debugChoicesVisible = false;
        content = content.Replace("$EMPTY$", "");
        if(content.Trim() == "")
            return null;
        Debug.LogFormat("{0}: CreateContentView {1}", Time.frameCount, content);

        // Non-instant story text brings the story view back and removes chevrons and in-text story
        // choices left from before; INFO: lines and instant views leave them.
        if(!instant && !content.StartsWith("INFO:")) {
            ShowStoryView();
            // Hide chevrons that may have been created previously on the story view, so they don't get in the way of the labels when we go back from the map into story view.
            ChevronButtonView[] chevs = storyLayout.contentParent.GetComponentsInChildren<ChevronButtonView>();
            foreach(ChevronButtonView view in chevs) {
                DestroyImmediate(view.gameObject);
            }
            if(storyChoiceGroupContainer != null) {
                ObjectPool.Despawn(storyChoiceGroupContainer.transform);
                storyChoiceGroupContainer = null;
                choiceContainerViews.Remove("@story");
            }
        }

        ContentView prefab = null;
        // $LINEBREAK$ becomes a line break and $AT$ an '@', after output tags have already been
        // parsed, so '@' can appear in shown text.
        content = content.Replace("$EMPTY$", "").Replace("$LINEBREAK$", "\n").Replace("$AT$", "@").Trim();
        if(content.StartsWith("HEADER:")) {
            prefab = storyLayout.GetContentStylePrefab("header");
            content = content.Replace("HEADER:", "").Trim();
        } else if(content.StartsWith("STYLE ")) {
            // 'STYLE quote: Some text' gives the style 'quote' and the text 'Some text'; the line
            // must have a colon after the style name.
            int colonIndex = content.IndexOf(':');
            string tagName = content.Substring("STYLE ".Length, colonIndex - "STYLE ".Length);
            prefab = storyLayout.GetContentStylePrefab(tagName);
            content = content.Substring(colonIndex + 1).Trim();
        } else if(content.StartsWith("SMALL:")) {
            prefab = storyLayout.GetContentStylePrefab("small");
            content = content.Replace("SMALL:", "").Trim();
        } else if(content.StartsWith("INFO:")) {
            prefab = Prefabs.Instance.gameplayInfoViewPrefab;
            content = content.Replace("INFO:", "").Trim();
        } else if(content.StartsWith("MARGIN:")) {
            prefab = Prefabs.Instance.emotionViewPrefab;
            content = content.Replace("MARGIN:", "").Trim();

            if(content.StartsWith("INV:")) {
                string itemId = content.Replace("INV:", "").Trim();
                // The item id must exist in the inventory list, since its name is read from the
                // found item.
                content = Player.Instance.playerState.inventoryList.Find(x => x.id == itemId).name;
            }

            // With marginContentInterval 4 and 'Tired' last shown at count 10, the same text at
            // count 14 is dropped and at count 15 shown; a different text is shown at any count.
            if(storyContentCount <= lastMarginContentCount + marginContentInterval && content == lastMarginText) {
                Debug.Log("Margin text omitted: " + content);
                return null;
            }

            lastMarginText = content;
            lastMarginContentCount = storyContentCount;
        } else {
            prefab = storyLayout.contentViewPrefab;
        }

        ContentView element = Instantiate(prefab);
        element.originalContent = originalContent;
        element.name = content;
        element.transform.SetParent(storyLayout.contentParent, false);
        // SetParent appends the view last; moving it to childCount - 2 puts it just above the
        // content bottom, so [A, Bottom] plus C becomes [A, C, Bottom].
        element.transform.SetSiblingIndex(storyLayout.contentParent.childCount - 2);

        if(instant) {
            element.LayoutTextInstantly(content);
        } else {
            element.LayoutText(content, lastChosenChoice);
        }

        // Info lines and instant views don't count as the last story element, so new-page and
        // 'wait for click' ignore them.
        if(!element.isGameplayInfo && !instant) {
            storyLayout.contentManager.SetLastStoryElement(StoryViewElementType.Content);
        }

        // Only non-instant views advance the count used for margin spacing and getContentCount.
        if(!instant) storyContentCount++;
        lastChosenChoice = "";

        return element;
    }

    private void CreateContentBottom() {
        GameObject element = Instantiate(Prefabs.Instance.contentBottomPrefab);
        element.transform.SetParent(storyLayout.contentParent, false);
    }

    /// <summary>
    /// Output tags whose text belongs in the story column.
    /// </summary>
    public static bool IsStoryOutputTag(string outputTag) {
        return outputTag == "@story" || outputTag == "@debug" || outputTag == "@inventory";
    }

    /// <summary>
    /// Output tags for the choice area and the zoom buttons.
    /// </summary>
    public static bool IsChoicesOutputTag(string outputTag) {
        return outputTag == "@choices" || outputTag == "@zoomin" || outputTag == "@zoomout";
    }

    public List<ChoiceView> UpdateChoiceGroupViews(IList<Choice> choices) {
        debugChoicesVisible = false;
        storyLayout.contentManager.DestroyChevrons();

        if(storyChoiceGroupContainer == null) {
            storyChoiceGroupContainer = Pools.Instance.GetPool("StoryChoiceContainer").Spawn<ChoiceGroupContainerView>(storyLayout.contentParent);
        }
        storyChoiceGroupContainer.transform.SetSiblingIndex(storyLayout.contentParent.childCount - 2);
        storyChoiceGroupContainer.FadeIn();

        bool isThereAnyChoiceForStory = false;
        List<ChoiceView> viewsToRender = new List<ChoiceView>();

        foreach(ChoiceGroupContainerView container in choiceContainerViews.Values) {
            ChoiceGroupView groupView = container.groupView;
            if(groupView == null || groupView.isBeingDestroyed) {
                // The horizontal pool is used only for the layout's horizontal alternative
                // container.
                if(choices != null)
                    groupView = ChoiceGroupFactory.Make(container, container == horizontalChoiceGroupContainer ? storyLayout.horizontalChoiceGroupPool : storyLayout.choiceGroupPool);
            }
            if(choices != null) {
                List<ChoiceView> t = groupView.LayoutChoices(choices);
                container.LayoutGroup();
                container.FadeIn();
                if(t.Count > 0 && container.choiceGroupId == "@story") {
                    isThereAnyChoiceForStory = true;
                }
                viewsToRender.AddRange(t);
            } else if(groupView && !groupView.isBeingDestroyed) {
                groupView.StartCoroutine(groupView.FadeOutAndContinue(null));
            }
        }
        RenderChoices(viewsToRender);

        ShowStoryView();

        if(!isThereAnyChoiceForStory) {
            ObjectPool.Despawn(storyChoiceGroupContainer.transform);
        } else {
            storyLayout.contentManager.SetLastStoryElement(StoryViewElementType.Choices);
        }

        return viewsToRender;
    }

    /// <summary>
    /// Renders through a coroutine, so numVisibleChoices is final only after it has stepped through
    /// the list.
    /// </summary>
    public void RenderChoices(List<ChoiceView> list) {
        StartCoroutine(RenderChoicesDelayed(list));
    }

    private IEnumerator RenderChoicesDelayed(List<ChoiceView> list) {
        numVisibleChoices = 0;
        int numVisibleChoicesOnMap = 0;
        string log = "We have " + list.Count + " to show. Showing: ";
        foreach(var choiceView in list) {
            if(choiceView == null)
                continue;
            ++numVisibleChoices;
            log += choiceView.content + "; ";
            choiceView.Render(0f);

            yield return new WaitForSeconds(0.005f); // fix for a bug when freezes could happen when a [DB-RUN] failed in RefreshView
            if(choiceView == null || choiceView.choiceGroupView == null) {
                continue;
            }
            if(choiceView.choiceGroupView.choiceGroupId != "@story" &&
                choiceView.choiceGroupView.choiceGroupId != "@choices") {
                numVisibleChoicesOnMap++;
            }
        }
        Debug.Log(log);

        if(numVisibleChoicesOnMap > 0 && WorldMapGlobe.instance.mainCamera.GetComponent<GlobeCamera>().cur.interactive && WorldMapGlobe.instance.mainCamera.enabled && lastUsedBkgName == "map"  ) {
            Main.Instance.ShowInteractivityInfo();
        }
    }


    /// <summary>
    /// Resets chevronButtonClicked so a waiter needs a new click; when attached, the chevron goes
    /// just above the content bottom and becomes the last story element.
    /// </summary>
    internal ChevronButtonView CreateChevronView(bool attach=true) {
        chevronButtonClicked = false;
        ChevronButtonView chevron = Instantiate(Prefabs.Instance.chevronViewPrefab);

        if(attach) {
            chevron.transform.SetParent(storyLayout.contentParent, false);
            chevron.transform.SetSiblingIndex(storyLayout.contentParent.childCount - 2);
            storyLayout.contentManager.SetLastStoryElement(StoryViewElementType.Chevron);
        }

        return chevron;
    }

    /// <summary>
    /// Maps v in [0, 1] to the depth-of-field focus distance: 1 gives 0.01, 0 gives 10 and 0.5
    /// gives about 5.0; values outside the range are clamped first.
    /// </summary>
    void UpdateBlur(float v) {
        v = 1.0f - Mathf.Clamp01(v);
        float distance = Mathf.Lerp(0.01f, 10f, v);

        PostProcessingBehaviour postProcessingBehaviour = worldCamera.GetComponent<PostProcessingBehaviour>();
        var s = postProcessingBehaviour.profile.depthOfField.settings;

        s.focusDistance = distance;
        postProcessingBehaviour.profile.depthOfField.settings = s;
    }

    void TravelStoryViewVisibilityTween_OnChange(float t) {
        storyLayout.canvasGroup.alpha = t;
    }

    /// <summary>
    /// Tweens alpha from its current value to 1 in 0.5 s and makes sure the content bottom exists.
    /// </summary>
    public void ShowStoryView()
    {
        storyLayout.canvasGroup.interactable = true;
        storyLayout.canvasGroup.blocksRaycasts = true;
        float f = storyLayout.canvasGroup.alpha;
        storyLayout.visibilityTween.Tween(f, 1f, 0.5f);
        UpdateContent();
    }

    /// <summary>
    /// Stops input at once and tweens alpha from its current value to 0 in 0.5 s.
    /// </summary>
    public void HideTravelStoryView() {
        storyLayout.canvasGroup.interactable = false;
        storyLayout.canvasGroup.blocksRaycasts = false;
        float f = storyLayout.canvasGroup.alpha;
        storyLayout.visibilityTween.Tween(f, 0.0f, 0.5f);
    }

    /// <summary>
    /// Margin tags look like ^"text"; only the first one is taken and cut out of the line.
    /// </summary>
    static Regex marginTagRegex = new Regex("\\^\\\"(.*?)\\\"", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    /// <summary>
    /// The output tag is the first '@' with the non-space characters after it, wherever it appears.
    /// </summary>
    static Regex outputTagRegex = new Regex("@(\\S*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static void ParseChoiceOrContent(string text, out DecipheredChoiceOrContent output) {
        output = new DecipheredChoiceOrContent() {
            outputTagParams = new string[] { }
        };

        // margin tag
        MatchCollection matches = marginTagRegex.Matches(text);

        if(matches.Count > 0) {
            Match match = matches[0];
            // Substring(2, length - 3) drops the leading ^" and the closing quote.
            output.marginTag = match.Groups[0].Value.Substring(2, match.Groups[0].Value.Length - 3);
            text = text.Remove(match.Groups[0].Index, match.Groups[0].Length).Trim();
        }

        // output tag
        matches = outputTagRegex.Matches(text);

        if(matches.Count > 0) {
            Match match = matches[0];
            output.outputTag = match.Groups[0].Value;
            output.content = text.Remove(match.Groups[0].Index, match.Groups[0].Length).Trim();

            string[] outputTagSplit = match.Groups[0].Value.Split(':');
            output.outputTag = outputTagSplit[0];
            output.outputTagParams = outputTagSplit.Skip(1).ToArray();
        } else {
            //we want to just put the text in
            output.outputTag = "@story";
            output.content = text;
        }
    }

    /// <summary>
    /// Logs all current Ink errors and warnings as one message, as an error if any error exists,
    /// then clears them so the next line doesn't report them again.
    /// </summary>
    public void LogInkErrors(string path, string content) {
        if(story.hasError || story.hasWarning) {
            String s = "";
            s += "Ink errors from [" + path + "] to [" + story.state.currentPathString + "]\nContent line: " + content;
            if(story.currentErrors != null)
                foreach(string e in story.currentErrors)
                    s += "\n" + e;
            if(story.currentWarnings != null)
                foreach(string w in story.currentWarnings)
                    s += "\n" + w;
            if(story.hasError)
                Debug.LogError(s);
            else
                Debug.LogWarning(s);

            story.ResetErrors();
        }
    }

    /// <summary>
    /// Moves the story to divert without resetting the call stack and runs its lines synchronously,
    /// running commands; any non-command text makes it return null. On success the story stays at
    /// the divert's choices and they are returned, since unlike GetTextFromDivert it doesn't put
    /// the story state back.
    /// </summary>
    public Choice[] GetChoicesFromDivert(string divert) {
        story.ResetErrors();
        story.ChoosePathString(divert, false);
        if(!story.canContinue && story.currentChoices.Count == 0) {
            Debug.LogError("GetChoicesFromDivert: divert has no content: " + divert);
            return null;
        }
        string content = "";
        while(story.canContinue) {
            string originalChoicePath = story.state.currentPathString;

            string newContent = story.Continue().Trim();
            LogInkErrors(originalChoicePath, newContent);
            bool wasCommand = ProcessCommandsNow(newContent);
            if(!wasCommand) {
                content += newContent + "\n";
            }

        }
        content = content.Trim(' ', '\n');

        if(content != "") {
            Debug.LogError("GetChoicesFromDivert: content (" + content + ") is not acceptable in a divert used to gather choices: " + divert + " " + story.state.currentPathString);
            return null;
        }

        return story.currentChoices.ToArray();
    }

    /// <summary>
    /// Runs divert synchronously and returns its text, lines joined with '\n' and trimmed, or null
    /// when it has no content or reaches choices; lines queued in storyBuffer are consumed first.
    /// With saveState the Ink state is captured first and put back on every return, so the main
    /// story is left where it was.
    /// </summary>
    public string GetTextFromDivert(string divert, bool saveState) {
        var state = saveState ? story.state.jsonToken : null;
        string content = "";
        story.ChoosePathString(divert, false);
        if(!story.canContinue) {
            Debug.LogError("GetTextFromDivert: divert has no content: " + divert);
            if(saveState) {
                story.state.jsonToken = state;
            }
            return null;
        }
        while(storyCanContinue()) {
            string originalChoicePath = story.state.currentPathString;

            string newContent = storyContinue();
            LogInkErrors(originalChoicePath, newContent);

            if(story.currentChoices.Count > 0) {
                Debug.LogError("GetTextFromDivert: choices are not acceptable in a divert used to gather text content: " + divert + " " + story.state.currentPathString);
                if(saveState) {
                    story.state.jsonToken = state;
                }
                return null;
            }

            bool wasCommand = ProcessCommandsNow(newContent);
            if(!wasCommand) {
                content += newContent + "\n";
            }
        }
        content = content.Trim(' ', '\n');

        if(content != "")
            Debug.Log("Ink content (text only): " + content);

        if(saveState) {
            story.state.jsonToken = state;
        }

        return content;
    }

    /// <summary>
    /// dist uses PathMovement's distance units, 1000 per ink kilometre; t is the fraction of the
    /// path.
    /// </summary>
    public struct ParsedTextLocation {
        public bool isValid;
        public bool isOnPath;
        public float dist;
        public float t;
        public LatLon latlon;
    }

    public ParsedTextLocation ParseTextLocation(string loc) {
        ParsedTextLocation res = new ParsedTextLocation();

        res.isValid = false;
        PathMovement movement = GetComponent<PathMovement>();
        string[] words = loc.Trim().Split(' ');
        if(words.Length == 1) {
            if(loc.Trim() == "@from") {
                LatLon coord = movement.path.GetPositionOnPath(movement.from);
                res.isValid = true;
                res.isOnPath = true;
                res.latlon = coord;
                res.t = movement.from;
                res.dist = movement.path.GetDistanceOnPath(movement.from);
            } else if(loc.Trim() == "@to") {
                LatLon coord = movement.path.GetPositionOnPath(movement.to);
                res.isValid = true;
                res.isOnPath = true;
                res.latlon = coord;
                res.t = movement.to;
                res.dist = movement.path.GetDistanceOnPath(movement.to);
            } else if(loc.Trim() == "@current") {
                LatLon coord = playerLocation;
                res.isValid = true;
                res.isOnPath = movement != null;
                res.latlon = coord;
                res.t = movement ? movement.CurrentPos : 0f;
                res.dist = movement ? movement.CurrentDist : 0f;
            } else {
                LatLon coord = GetLatLonFromString(loc);
                // Valid only when the location resolves to something other than zero, the
                // not-found value.
                res.isValid = coord != LatLon.zero;
                res.isOnPath = false;
                res.latlon = coord;
                res.t = movement ? movement.path.GetFractionOfPath(coord) : 0f;
                res.dist = movement ? movement.path.GetDistanceOnPath(coord) : 0f;
            }
            return res;
        } else if(words.Length == 3) {
            float t = 0, dist = 0;
            if(words[2].Trim() == "@from") {
                t = movement.from;
                // Here @from uses from times the path length, not GetDistanceOnPath as the
                // one-word form does.
                dist = movement.from * movement.path.length;
            } else if(words[2].Trim() == "@to") {
                t = movement.to;
                dist = movement.to * movement.path.length;
            } else if(words[2].Trim() == "@current") {
                t = movement.CurrentPos;
                dist = movement.CurrentDist;
            } else {
                Vector2 coord = GetLatLonFromString(words[2]);
                t = movement.path.GetFractionOfPath(coord);
                dist = movement.path.GetDistanceOnPath(coord);
            }

            string type = words[1];
            string sign = words[0];
            float tDelta = 0f;
            float distDelta = 0f;

            if(sign.EndsWith("km")) {
                distDelta = float.Parse(sign.Substring(0, sign.Length - 2));
                tDelta = 1000 * distDelta / movement.path.length;
            } else if(sign.EndsWith("s")) {
                // Seconds are turned into distance with the movement's speed, then handled like
                // kilometres.
                distDelta = float.Parse(sign.Substring(0, sign.Length - 1)) * movement.speed;
                tDelta = 1000 * distDelta / movement.path.length;
            } else {
                Debug.LogError("invalid unit: " + loc);
                return res;
            }

            if(type == "after") {
                t += tDelta;
                dist += 1000 * distDelta;
            } else if(type == "before") {
                t -= tDelta;
                dist -= 1000 * distDelta;
            } else {
                Debug.LogError("use after or before: " + loc);
                return res;
            }

            res.isValid = true;
            res.isOnPath = true;
            res.t = t;
            res.dist = dist;
            res.latlon = movement.path.GetPositionOnPath(t);
            return res;
        } else {
            Debug.LogError("Unrecognized format (should be e.g. 2km after @paris, or 0.1 etc.: " + loc + ", was: " + loc);
            return res;
        }
    }

    /// <summary>
    /// Builds the photo credit line, or an empty string without a creator. The licence is added
    /// when showLicense is set or it starts with 'CC', and derivative images add '| edited'. For
    /// example creator X, licence 'CC BY', single line and no title give 'Photo: X  | CC BY'.
    /// </summary>
    public static string GetAttributionString(ImageAttribution attr, bool multiLine = false) {
        string license = "";
        if(!string.IsNullOrEmpty(attr.licence)) {
            if(attr.showLicense || attr.licence.StartsWith("CC")) {
                license = string.Format(" | {0}", attr.licence);
            }
        }

        string sourceIcon = "";

        if(string.IsNullOrEmpty(attr.creator))
            return "";

        if(attr.derivative) {
            return string.Format("Photo{3}{0} {1}| edited{2}{4}{5}", attr.creator, sourceIcon, license, multiLine ? "\n" : ": ", attr.showTitle ? (multiLine ? "\n" : " – ") : "", attr.showTitle ? attr.title : "");
        }
        return string.Format("Photo{3}{0} {1}{2}{4}{5}", attr.creator, sourceIcon, license, multiLine ? "\n" : ": ", attr.showTitle ? (multiLine ? "\n" : " – ") : "", attr.showTitle ? attr.title : "");
    }

    /// <summary>
    /// Fits the background rect to the sprite for the travel layout, or for any layout on vertical
    /// platforms; other cases return unchanged. Vertical platforms scale the container by the
    /// wrapper's own scale and a factor of at least 1, keeping the sprite's aspect. Tablets squash
    /// layout0 and either show the full image with a capped offset or shift it sideways, and
    /// narrower screens shift it by the imageCenter share of the extra width.
    /// </summary>
    public void SetupGeometryForWrapper(ImageWrapper wrapper) {
        if(storyLayout.id != "travel" && !WanderlustPlatform.vertical) {
            return;
        }

        if(storyLayout.backgroundLayout_ipad) {
            storyLayout.backgroundLayout_ipad.gameObject.SetActive(false);
        }

        RectTransform backgroundRT = (RectTransform)storyLayout.backgroundCanvasGroup.transform;

        if(WanderlustPlatform.vertical) {
            if(storyLayout == null)
                return;
            RectTransform containerTransform = (RectTransform)storyLayout.backgroundFaderCanvasGroup.transform;
            Vector2 containerSize = containerTransform.GetSize();
            Vector2 graphicsSize = wrapper.Sprite.rect.size;

            float maxContainerAspect = 1f; // height // width
            // For a 1000 x 500 container this is 2 / 1.5 = 1.33, so ar becomes 1.33.
            float graphicsAspect = containerSize.x / containerSize.y  / 1.5f; // width / height
            
            float ar = Mathf.Max(maxContainerAspect, graphicsAspect);

            backgroundRT.anchoredPosition = containerTransform.anchoredPosition + new Vector2(wrapper.verticalLayoutXOffset, wrapper.verticalLayoutYOffset);
            Vector2 targetSize = containerSize * wrapper.verticalLayoutScale * ar;
            // Width follows the sprite aspect from the target height, and the container width is
            // subtracted because sizeDelta is measured relative to the anchored area. With the
            // numbers above, scale 1 and a 2000 x 1000 sprite: 666.7 high, 1333 wide, sizeDelta x
            // of 333.
            targetSize = new Vector2(targetSize.y * graphicsSize.x / graphicsSize.y, targetSize.y);
            targetSize.x -= containerSize.x;
            backgroundRT.sizeDelta = targetSize;
        } else if(WanderlustPlatform.tablet) {
            storyLayout.backgroundLayout0.transform.localScale = new Vector3(1, 1 / aspectFraction, 1);

            if(wrapper.showFullSizeOnTablet) {
                // Capped at -250: with a 1536-pixel-high screen and aspectFraction 0.9 the offset
                // is -153.6.
                float offset = Mathf.Max(-Screen.height * (1 - aspectFraction), -250);
                backgroundRT.anchoredPosition = Vector2.zero;
                backgroundRT.sizeDelta = new Vector2(backgroundRT.sizeDelta.x, offset);

                if(storyLayout.backgroundLayout_ipad) {
                    storyLayout.backgroundLayout_ipad.gameObject.SetActive(true);
                }
            } else {
                // Without a custom offset, aspectFraction 0.9 gives 1080 x 0.1 x 1.5 = 162.
                float offset = wrapper.customOffsetOnTablet == 0 ? 1080 * (1 - aspectFraction) * 1.5f : Mathf.Lerp(4 * wrapper.customOffsetOnTablet, 0, aspectFraction);
                backgroundRT.anchoredPosition = new Vector2(offset, 0);
                backgroundRT.sizeDelta = new Vector2(backgroundRT.sizeDelta.x, 0);

                if(storyLayout.backgroundLayout_ipad) {
                    storyLayout.backgroundLayout_ipad.gameObject.SetActive(false);
                }
            }
        } else if(aspectFraction < 1) {
            // For width 1920, aspectFraction 0.8 and imageCenter 0.5: (2400 - 1920) x 0.5 = 240.
            float xOffset = (backgroundRT.sizeDelta.x / aspectFraction - backgroundRT.sizeDelta.x) * (1f - wrapper.imageCenter);
            backgroundRT.anchoredPosition = new Vector2(xOffset, 0);
            if(storyLayout.backgroundLayout_ipad) {
                storyLayout.backgroundLayout_ipad.gameObject.SetActive(false);
            }
        } else {
            backgroundRT.anchoredPosition = Vector2.zero;
            backgroundRT.sizeDelta = new Vector2(backgroundRT.sizeDelta.x, 0);
            if(storyLayout.backgroundLayout_ipad) {
                storyLayout.backgroundLayout_ipad.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Last background loaded by bkg-show, so repeating the same name does nothing.
    /// </summary>
    private string lastBackground = "";
    /// <summary>
    /// Shows a background image. When none is visible it sets geometry, material, sprite and credit
    /// and fades it in over 1 s; the original material is cached once so recolouring can be
    /// switched off and back on. A smaller offset slides in after a 1 s delay and a larger one is
    /// set at once. When a background is already visible it cross-fades through the fader instead.
    /// </summary>
    public void ShowTravelStoryViewBackground(ImageWrapper wrapper, BackgroundAnim anim = BackgroundAnim.Default) {
        lastUsedBkgName = wrapper.Sprite.name;
        lastUsedRecolor = wrapper.autoRecolorImage || !wrapper.CustomPostprocessAllowed();
        currentAnim = anim;
        if(storyLayout.backgroundCanvasGroup.alpha == 0) {
            {
                if(storyLayout.bkg_colorizerMaterial == null)
                    storyLayout.bkg_colorizerMaterial = storyLayout.backgroundCanvasGroup.GetComponent<Image>().material;
                SetupGeometryForWrapper(wrapper);

                storyLayout.backgroundCanvasGroup.GetComponent<Image>().material = lastUsedRecolor ? storyLayout.bkg_colorizerMaterial : null;
                storyLayout.backgroundCanvasGroup.GetComponent<ApplyPalette>().enabled = lastUsedRecolor;
                storyLayout.backgroundCanvasGroup.GetComponent<Image>().sprite = wrapper.Sprite;
                storyLayout.attribution.ToggleActive(true);
                storyLayout.attribution.text.text = GetAttributionString(wrapper.Attribution);
                storyLayout.attribution.ToggleBackgroundImage(wrapper.ShouldShowAttributionBackground());
                storyLayout.backgroundTween.Tween(storyLayout.backgroundCanvasGroup.alpha, 1f, 1f);
                backgroundChangedTime = Time.time;
                if(!storyLayout.dontMoveBackground) {
                    Debug.LogFormat("[bkgoffset] change offset {0}", wrapper.backgroundOffsetX);
                    storyLayout.backgroundOffsetTween.Stop();
                    if(wrapper.backgroundOffsetX < storyLayout.backgroundLayout0.anchoredPosition.x)
                        MoveTextBackground(wrapper.backgroundOffsetX, 1f, 1f);
                    else
                        ChangeTravelStoryViewOffset(wrapper.backgroundOffsetX);
                }
                AnimateResourcesBackground(wrapper.useBackgroundForResources ? 1f : 0f, 1f);
            }
        } else {
            StartCoroutine(SwitchStoryViewBackground_(wrapper));
        }
    }

    /// <summary>
    /// Covers the old image with the fader in 0.5 s, swaps sprite, material, geometry and credit
    /// while covered, then fades the fader out.
    /// </summary>
    private IEnumerator SwitchStoryViewBackground_(ImageWrapper wrapper) {
        WaitForSeconds wait = new WaitForSeconds(.5f);
        storyLayout.backgroundFaderTween.Tween(storyLayout.backgroundFaderCanvasGroup.alpha, 1f, .5f);

        AnimateResourcesBackground(wrapper.useBackgroundForResources ? 1f : 0f, .5f);

        yield return wait;
        SetupGeometryForWrapper(wrapper);
        if(!storyLayout.dontMoveBackground) {
            Debug.LogFormat("[bkgoffset] change offset {0}", wrapper.backgroundOffsetX);
            storyLayout.backgroundOffsetTween.Stop();
            ChangeTravelStoryViewOffset(wrapper.backgroundOffsetX);
        }
        storyLayout.backgroundCanvasGroup.GetComponent<Image>().material = wrapper.autoRecolorImage || !wrapper.CustomPostprocessAllowed() ? storyLayout.bkg_colorizerMaterial : null;
        storyLayout.backgroundCanvasGroup.GetComponent<ApplyPalette>().enabled = wrapper.autoRecolorImage || !wrapper.CustomPostprocessAllowed();
        storyLayout.backgroundCanvasGroup.GetComponent<Image>().sprite = wrapper.Sprite;
        storyLayout.attribution.ToggleActive(true);
        storyLayout.attribution.text.text = GetAttributionString(wrapper.Attribution);
        storyLayout.attribution.ToggleBackgroundImage(wrapper.ShouldShowAttributionBackground());
        storyLayout.backgroundFaderTween.Tween(storyLayout.backgroundFaderCanvasGroup.alpha, 0f, .5f);
        backgroundChangedTime = Time.time;
    }

    /// <summary>
    /// Slides layout0 to offset. With a delay the curve holds the start value for delay seconds,
    /// then moves over time; for example, delay 1 and time 1 give keys at 0 s and 1 s on the start
    /// and at 2 s on the target.
    /// </summary>
    void MoveTextBackground(float offset, float time, float delay=0f) {
        if(storyLayout.dontMoveBackground) {
            return;
        }

        Debug.LogFormat("[bkgoffset] move offset {0}, delay {1}", offset, delay);
        if(delay == 0f)
            storyLayout.backgroundOffsetTween.Tween(storyLayout.backgroundLayout0.anchoredPosition.x, offset, time);
        else {
            float start = storyLayout.backgroundLayout0.anchoredPosition.x;
            float target = offset;
            AnimationCurve curve = new AnimationCurve(
                new Keyframe(0f, start),
                new Keyframe(delay, start),
                new Keyframe(delay + time, target)
            );
            storyLayout.backgroundOffsetTween.Tween(target, delay + time, curve);
        }
    }

    void AnimateResourcesBackground(float target, float time) {
        if(storyLayout.extraBackgroundForResources) {
            storyLayout.resourcesBackgroundTween.Tween(storyLayout.extraBackgroundForResources.alpha, target, time);
        }
    }

    float targetMapBkgOffset = 0f;
    /// <summary>
    /// Returns to the map view: the world camera is on again at once, the background and fader fade
    /// out over 1 s, and layout0 slides now only if bkgOffset is larger than its position;
    /// otherwise CompleteTravelStoryViewBackground moves it after the fade.
    /// </summary>
    public void HideTravelStoryViewBackground(float bkgOffset = 0f) {
        worldCamera.enabled = true;
        lastUsedBkgName = "map";
        lastUsedRecolor = true;

        storyLayout.backgroundTween.Tween(storyLayout.backgroundCanvasGroup.alpha, 0f, 1f);
        storyLayout.backgroundFaderTween.Tween(storyLayout.backgroundFaderCanvasGroup.alpha, 0f, 1f);
        targetMapBkgOffset = bkgOffset;
        if(targetMapBkgOffset > storyLayout.backgroundLayout0.anchoredPosition.x && !storyLayout.dontMoveBackground) {
            MoveTextBackground(targetMapBkgOffset, 1f);
        }
        AnimateResourcesBackground(0f, 1f);
        storyLayout.attribution.ToggleActive(false);
    }

    void ChangeTravelStoryViewBackground(float t) {
        storyLayout.backgroundCanvasGroup.alpha = t;
        if(storyLayout.backgroundCanvasGroup_extra_iphone) {
            storyLayout.backgroundCanvasGroup_extra_iphone.alpha = t;
        }
        storyLayout.attribution.SetAlpha(t);
    }

    void ChangeResourcesBackground(float t) {
        if(storyLayout.extraBackgroundForResources) {
            storyLayout.extraBackgroundForResources.alpha = t;
        }
    }

    void ChangeStoryViewBackgroundFader(float t) {
        storyLayout.backgroundFaderCanvasGroup.alpha = t;
    }

    void ChangeTravelStoryViewOffset(float t) {
        storyLayout.backgroundLayout0.anchoredPosition = new Vector2(t, storyLayout.backgroundLayout0.anchoredPosition.y);
    }

    /// <summary>
    /// Called when a background tween ends: the world camera is on only while the background is
    /// less than half opaque, and a fully hidden background lets layout0 move to the stored map
    /// offset.
    /// </summary>
    void CompleteTravelStoryViewBackground() {
        worldCamera.enabled = storyLayout.backgroundCanvasGroup.alpha < 0.5f;
        if(storyLayout.backgroundCanvasGroup.alpha == 0f && !storyLayout.dontMoveBackground) {
            MoveTextBackground(targetMapBkgOffset, 1f);
        }
    }

    /// <summary>
    /// Names must be lower case (see registeredCommands); hide, hidepath and hideroute are aliases
    /// of one handler.
    /// </summary>
    void RegisterCommands() {
        RegisterCommand("open", cmdOpen);
        RegisterCommand("fade", cmdFade);
        RegisterCommand("story", cmdStory);
        RegisterCommand("wait", cmdWait);
        RegisterCommand("playerlocation", cmdPlayerLocation);
        RegisterCommand("playerlocationslow", cmdPlayerLocationSlow);
        RegisterCommand("centermap", cmdCenterMap);
        RegisterCommand("centermapslow", cmdCenterMapSlow);
        RegisterCommand("cammodifier", cmdCamModifier);
        RegisterCommand("mapconstraint", cmdMapConstraint);
        RegisterCommand("showroute", cmdShowPathObj);
        RegisterCommand("showlabel", cmdShowLabel);
        RegisterCommand("addlabel", cmdAddLabel);
        RegisterCommand("hidelabels", cmdHideLabels);
        RegisterCommand("hide", cmdHidePath);
        RegisterCommand("hidepath", cmdHidePath);
        RegisterCommand("hideroute", cmdHidePath);
        RegisterCommand("showpath", cmdShowPath);
        RegisterCommand("pathparams", cmdPathParams);
        RegisterCommand("showpathdesc", cmdShowPathDesc);
        RegisterCommand("pathdescparams", cmdPathDescParams);
        RegisterCommand("moveplayeronpath", cmdMovePlayerOnPath);
        RegisterCommand("changemove", cmdChangeMove);
        RegisterCommand("packing", cmdPacking);
        RegisterCommand("inventory", cmdInventory);
        RegisterCommand("loadtiles", cmdLoadTiles);
        RegisterCommand("divert", cmdDivert);
        RegisterCommand("set", cmdSet);
        RegisterCommand("visual", cmdVisual);
        RegisterCommand("ui", cmdUI);
        RegisterCommand("audio", cmdAudio);
        RegisterCommand("debug", cmdDebug);
        RegisterCommand("special-button", cmdSpecialButton);
        RegisterCommand("easy-anim", cmdEasyAnim);
        RegisterCommand("openlink", cmdOpenLink);
        RegisterCommand("openad", cmdOpenAd);
        RegisterCommand("changezoom", cmdChangeZoom);
    }

    IEnumerator cmdLoadTiles(string[] words) {
        if(words.Length != 2) {
            Debug.LogError("Invalid loadtiles command. Usage: loadtiles <cache_id>");
            yield break;
        }

        string cacheId = words[1];
        WorldMapGlobe.instance.LoadCache(cacheId);
        yield break;
    }

    /// <summary>
    /// Arguments are key=value pairs: time sets the animation length, '*' keys multiply and '+'
    /// keys add to the camera's distance, fov, rotation and translation. For example, cammodifier
    /// time=2 dist*=1.5 rotx+=10 animates over 2 s. Unknown keys are logged and skipped.
    /// </summary>
    IEnumerator cmdCamModifier(string[] words) {
        GlobeCameraParamsModifier modifier = new GlobeCameraParamsModifier();
        float secs = 0f;
        for(int i = 1; i < words.Length; i++) {
            string[] kvp = words[i].Split('=');
            string kk = kvp[0].Trim();
            string vv = kvp[1].Trim();
            if(kk == "time") {
                secs = float.Parse(vv);
            } else if(kk == "dist*") {
                modifier.distMult = float.Parse(vv);
            } else if(kk == "fov*") {
                modifier.fovMult = float.Parse(vv);
            } else if(kk == "dist+") {
                modifier.distMod = float.Parse(vv);
            } else if(kk == "rotx+") {
                modifier.rotMod.x = float.Parse(vv);
            } else if(kk == "roty+") {
                modifier.rotMod.y = float.Parse(vv);
            } else if(kk == "rotz+") {
                modifier.rotMod.z = float.Parse(vv);
            } else if(kk == "translx*") {
                modifier.translMult.x = float.Parse(vv);
            } else if(kk == "transly*") {
                modifier.translMult.y = float.Parse(vv);
            } else if(kk == "translz*") {
                modifier.translMult.z = float.Parse(vv);
            } else if(kk == "translx+") {
                modifier.translMod.x = float.Parse(vv);
            } else if(kk == "transly+") {
                modifier.translMod.y = float.Parse(vv);
            } else if(kk == "translz+") {
                modifier.translMod.z = float.Parse(vv);
            } else {
                Debug.LogError("invalid argument to cammodifier: " + words[i]);
            }
        }

        Main.Instance.gameState.worldCamera.GetComponent<GlobeCamera>().AnimateModifier(modifier, secs);

        yield break;
    }

    /// <summary>
    /// Only 'tiles=true' or 'tiles=1' turns map tiles on; any other value turns them off.
    /// </summary>
    IEnumerator cmdVisual(string[] words) {
        for(int i = 1; i < words.Length; i++) {
            string[] kvp = words[i].Split('=');
            string kk = kvp[0].Trim();
            string vv = kvp[1].Trim();
            if(kk == "tiles") {
                WorldMapGlobe.instance.showTiles = vv == "true" || vv == "1";
            }
        }
        yield break;
    }

    /// <summary>
    /// Usage: special-button &lt;id&gt; &lt;divert&gt;, with exactly two arguments.
    /// </summary>
    IEnumerator cmdSpecialButton(string[] words) {
        if(words.Length != 3) {
            Debug.LogError("special-button: invalid args");
            yield break;
        }

        ShowSpecialButton(words[1], words[2]);
    }

    /// <summary>
    /// Applies 'key=value' UI settings in order. Settings that must survive a load store a replay
    /// command in lastUICommands under their key, quoted as ui "key=value" so it tokenizes back
    /// into one word, and only the newest per key is kept. Some keys wait: snapshot a frame,
    /// title-page until the page is gone, playcamtimeline until the timeline ends, preload and
    /// tiles until the bundle is ready.
    /// </summary>
    IEnumerator cmdUI(string[] words) {
        for(int i = 1; i < words.Length; i++) {
            string[] kvp = words[i].Split('=');
            string kk = kvp[0].Trim();
            string vv = kvp.Length > 1 ? kvp[1].Trim() : "";

            if(kk == "allowexacttime") {
                TimeDisplay.allowExactTime = (vv == "true" || vv == "1");
                // Turning exact time off also hides it; turning it on leaves the current choice.
                TimeDisplay.showExactTime = TimeDisplay.allowExactTime ? TimeDisplay.showExactTime : false;
                Player.Instance.SetResourcesInUI();

                lastUICommands["allowexacttime"] = string.Format("ui \"{0}={1}\"", kk, vv);
            } else if(kk == "exacttime") {
                // Exact time can only be shown while it is allowed.
                TimeDisplay.showExactTime = TimeDisplay.allowExactTime ? (vv == "true" || vv == "1") : false;
                Player.Instance.SetResourcesInUI();

                lastUICommands["exacttime"] = string.Format("ui \"{0}={1}\"", kk, vv);
            } else if(kk == "palette") {
                // Plain palette changes aren't recorded, since SerializeUI saves the last
                // persistent palette separately.
                Palettes.Instance.ClearSchedule();
                Palettes.Instance.SetCurrentPalette(vv, false, false, false);
            } else if(kk == "instant-palette") {
                Palettes.Instance.ClearSchedule();
                Palettes.Instance.SetCurrentPalette(vv, true, false, true);
            } else if(kk == "palette-schedule") {
                Palettes.Instance.ClearSchedule();
                // '8:morning,20:night' adds two entries; pairs without exactly one ':' are
                // skipped.
                string[] vvs = vv.Split(',');
                for(int j = 0; j < vvs.Length; j++) {
                    string[] schpair = vvs[j].Split(':');
                    if(schpair.Length != 2)
                        continue;
                    float time = float.Parse(schpair[0]);
                    Palettes.Instance.AddScheduleElement(time, schpair[1]);
                }
                Palettes.Instance.StartSchedule();

                lastUICommands["palette-schedule"] = string.Format("ui \"{0}={1}\"", kk, vv);
            } else if(kk == "time-schedule") {
                Player.Instance.timeDisplay.ClearSchedule();
                string[] vvs = vv.Split(',');
                for(int j = 0; j < vvs.Length; j++) {
                    string[] schpair = vvs[j].Split(':');
                    if(schpair.Length != 2)
                        continue;
                    float time = float.Parse(schpair[0]);
                    Player.Instance.timeDisplay.AddScheduleElement(time, schpair[1]);
                }
                Player.Instance.timeDisplay.StartSchedule();

                lastUICommands["time-schedule"] = string.Format("ui \"{0}={1}\"", kk, vv);
            } else if(kk == "story-layout") {
                ChangeLayout(vv);

                lastUICommands["story-layout"] = string.Format("ui \"{0}={1}\"", kk, vv);
            } else if(kk == "reset") {
                ClearContent();
            } else if(kk == "snapshot") {
                // The first snapshot with this name hides its hide list, then shows its show list;
                // a missing name changes nothing but is still recorded.
                foreach(UILayoutSnapshot snapshot in snapshots) {
                    if(snapshot.name == vv) {
                        Debug.Log("Using snapshot " + vv);

                        foreach(GameObject go in snapshot.hide) {
                            if(go)
                                go.SetActive(false);
                        }
                        foreach(GameObject go in snapshot.show) {
                            if(go)
                                go.SetActive(true);
                        }
                        break;
                    }
                }
                AddSnapshotToLastUICommands(vv);
                // Palette events run a frame later, after the changed objects are active.
                yield return null;
                Palettes.Instance.CallInvokeEvents();
            } else if(kk == "rtanim") {
                RTAnimator.Animate(storyLayout.canvasGroup.gameObject, vv);
            } else if(kk == "rtanimx") {
                string[] psplit = vv.Split(',');
                RTAnimator.Animate(GameObject.Find(psplit[0]), psplit[1]);
            } else if(kk == "uitext") {
                string[] psplit = vv.Split(',');
                GameObject.Find(psplit[0]).GetComponent<TextMeshProUGUI>().text = psplit[1];
            } else if(kk == "enable-pause-button") {
                bool interactable = (vv == "true" || vv == "1");
                Main.Instance.gameState.settingsButton.SetInteractable(interactable);
            } else if(kk == "title-page") {
                // Skipped in the editor mode that plays a story ignoring the save; otherwise the
                // page is shown and polled every 0.1 s until its alpha is 0.
                if(WanderlustEditorSetup.GetDebugEditorGameMode() != DebugEditorGameMode.PlaySelectedStoryIgnoringSave) {
                    if(allowFadeOut) {
                        FadePanel.Instance.FadeOut(true);
                        allowFadeOut = false;
                    }

                    storyTitlePage.Show();
                    WaitForSeconds wait = new WaitForSeconds(.1f);
                    yield return wait;
                    while(storyTitlePage.alpha > 0f) {
                        yield return wait;
                    }
                }
            }else if(kk == "playcamtimeline") {
                // Usage: playcamtimeline=<skip divert>,<done divert>. The timeline's second and
                // third outputs are bound to the two quote animators, then it plays from the start
                // while the camera follows the animator; the skip input jumps to the end only when
                // debugging is allowed, and the story then diverts to the matching target.
                string[] psplit = vv.Split(',');
                string targetSkip = psplit[0];
                string targetDone = psplit[1];

                worldCamera.GetComponent<GlobeCamera>().useAnimator = true;
                PlayableDirector pdir = worldCamera.GetComponent<PlayableDirector>();
                UnityEngine.Object bindingObj = pdir.playableAsset.outputs.ElementAt(1).sourceObject;
                Animator animator = GameObject.Find("Intro quotes/quote1").GetComponent<Animator>();
                pdir.SetGenericBinding(bindingObj, animator);
                bindingObj = pdir.playableAsset.outputs.ElementAt(2).sourceObject;
                animator = GameObject.Find("Intro quotes/quote2").GetComponent<Animator>();
                pdir.SetGenericBinding(bindingObj, animator);
                pdir.Stop();
                pdir.Play();
                FadePanel.Instance.FadeOut(true);
                WaitForEndOfFrame wait = new WaitForEndOfFrame();
                yield return wait;

                bool skipped = false;
                while(pdir.time < pdir.duration) {
                    if(skipPressedThisFrame && WanderlustDebugParadise.allowDebug) {
                        Debug.Log("skipped");
                        pdir.time = pdir.duration;
                        skipped = true;
                        break;
                    }
                    yield return wait;
                }
                worldCamera.GetComponent<GlobeCamera>().useAnimator = false;

                AdvanceStory(skipped ? targetSkip : targetDone);
            } else if(kk == "transport-mode-icon") {
                lastUICommands["transport-mode-icon"] = string.Format("ui \"{0}={1}\"", kk, vv);
                
                Sprite s = Resources.Load<Sprite>("icons/mode/" + vv);
                if(s == null) {
                    Debug.LogErrorFormat("Can't load transport mode icon: {0}", vv);
                } else {
                    playerLocationIndicator_Trip.transform.Find("icon").GetComponent<Image>().sprite = s;
                }
            } else if(kk == "currency") {
                Player.Instance.playerState.Currency = vv;
            } else if (kk == "story-desc") {
                Player.Instance.StoryDescText.text = vv;
                lastUICommands["story-desc"] = string.Format("ui \"{0}={1}\"", kk, vv);
            } else if(kk == "restore-labels") {
                // Labels come back only when no movement is running.
                if(GetComponent<PathMovement>() == null)
                    SetStateOfComponentsInTravel(false);
            } else if(kk == "unlock-stamp") {
                // Analytics hears about a stamp only the first time; the id is added to the list
                // every time.
                if(!unlockedStamps.Contains(vv)) {
                    Analytics.UnlockStamp(vv);
                }
                unlockedStamps.Add(vv);
            } else if(kk == "preload") {
                yield return StartCoroutine(WanderlustAssets.ChangeBundle(ResourceGroup.ArtBackgrounds, vv));
            }
             else if(kk == "tiles") {
                yield return StartCoroutine(WanderlustAssets.ChangeBundle(ResourceGroup.Maptiles, vv));
            }
        }
    }

    /// <summary>
    /// hidepath and pathparams start the custom command list afresh, so only commands issued after
    /// them are replayed on load.
    /// </summary>
    void ResetCustomPathCommand() {
        lastCustomPathCommands = "";
    }

    /// <summary>
    /// Each entry ends with '\n'; the empty last piece after splitting is skipped on replay.
    /// </summary>
    void AddElementToCustomPathCommand(string value) {
        lastCustomPathCommands += value + "\n";
    }

    /// <summary>
    /// Keeps one replay command with the last five snapshots in order: 'ui' plus up to five quoted
    /// words, dropping the oldest when a sixth arrives. The stored text is split on spaces, so
    /// snapshot names must not contain spaces.
    /// </summary>
    void AddSnapshotToLastUICommands(string value) {
        List<string> commandWords = null;
        if(lastUICommands.ContainsKey("snapshots")) {
            commandWords = lastUICommands["snapshots"].Split(' ').ToList();
        } else {
            commandWords = new List<string>();
            commandWords.Add("ui");
        }
        commandWords.Add("\"snapshot=" + value + "\"");
        if(commandWords.Count > 6)
            commandWords.RemoveAt(1);
        lastUICommands["snapshots"] = string.Join(" ", commandWords);
    }

    /// <summary>
    /// Switches to the layout with this id, and First throws if none matches. Every layout's tweens
    /// stop and each is hidden and deactivated, then the new one is shown and the camera
    /// field-of-view correction, camera viewport, map UI camera viewport, choice paging,
    /// alternative container, overlay and meta flag follow it. Content is reset and tiles are
    /// rechecked.
    /// </summary>
    void ChangeLayout(string newLayoutID) {
        foreach(var l in layouts) {
            l.visibilityTween.Stop();
            l.backgroundTween.Stop();
            l.backgroundOffsetTween.Stop();
            l.backgroundCanvasGroup.alpha = 0;
            if(l.backgroundCanvasGroup_extra_iphone) {
                l.backgroundCanvasGroup_extra_iphone.alpha = 0;
            }
            l.canvasGroup.alpha = 0;
            l.canvasGroup.interactable = false;
            l.canvasGroup.blocksRaycasts = false;
            l.canvasGroup.gameObject.SetActive(false);
        }
        storyLayout = layouts.First(l => l.id == newLayoutID);
        storyLayout.canvasGroup.gameObject.SetActive(true);

        worldCamera.GetComponent<GlobeCamera>().camFOVCorrection = storyLayout.camFovMultiplier;
        
        var mapCameraVieportScaler = storyLayout.mapCameraVieportScaler;
        // Without a viewport scaler the camera covers the whole screen.
        Rect srect = mapCameraVieportScaler != null ? mapCameraVieportScaler.GetRekt() : new Rect(0f, 0f, 1f, 1f);
        worldCamera.rect = srect;
        if(mapChoicesManager) {
            mapChoicesManager.divideChoicesIntoPages = storyLayout.divideMapChoicesIntoPages;
        }
        Main.Instance.gameState.mapUICanvas.GetComponent<Canvas>().worldCamera.rect = srect;
        if(storyLayout.alternativeChoiceGroupContainer != null) {
            choiceContainerViews[storyLayout.alternativeChoiceGroupContainer.choiceGroupId] = storyLayout.alternativeChoiceGroupContainer;
        }

        storyLayout.canvasGroup.alpha = 1;
        storyLayout.canvasGroup.interactable = true;
        storyLayout.canvasGroup.blocksRaycasts = true;

        if(mapChoicesManager) {
            mapChoicesManager.view.SetOverlay(storyLayout.mapOverlay);
        }

        if(mapChoicesManager && mapChoicesManager.cameraOperator) {
            mapChoicesManager.cameraOperator.isInMetaLayout = newLayoutID == "meta";
        }

        Main.Instance.GetComponent<DeviceScaler>().Refresh();

        UpdateContent();
        storyLayout.contentManager.Reset();
        WorldMapGlobe.instance.CheckTilesNextUpdate();
    }

    /// <summary>
    /// Only 'reset-progress' is handled, clearing Ink visit counts.
    /// </summary>
    IEnumerator cmdDebug(string[] words) {
        for(int i = 1; i < words.Length; i++) {
            string[] kvp = words[i].Split('=');
            string kk = kvp[0].Trim();
            if(kk == "reset-progress") {
                story.state.ResetVisitCount();
            }
        }

        yield break;
    }

    /// <summary>
    /// Each key plays an audio event under its folder prefix; only 'switch' is stored for replay,
    /// so music, stingers and ambience aren't restarted by a load.
    /// </summary>
    IEnumerator cmdAudio(string[] words) {
        for(int i = 1; i < words.Length; i++) {
            string[] kvp = words[i].Split('=');
            string kk = kvp[0].Trim();
            string vv = kvp[1].Trim();
            if(kk == "stinger") {
                Main.Instance.AudioPlayer.PlayFModEvent("event:/stingers/" + vv);
            } else if(kk == "stinger-def") {
                Main.Instance.AudioPlayer.PlayFModEvent("event:/stingers/" + vv);
            } else if(kk == "ui") {
                Main.Instance.AudioPlayer.PlayFModEvent("event:/ui/" + vv);
            } else if(kk == "music") {
                Main.Instance.AudioPlayer.PlayFModEvent("event:/music/" + vv);
            } else if(kk == "ambience") {
                Main.Instance.AudioPlayer.PlayFModEvent("event:/ambience/" + vv);
            } else if(kk == "switch") {
                SoundBankSwitcher.Switch(vv);

                lastAudioCommands["switch"] = string.Format("audio \"switch={0}\"", vv);
            } else if(kk == "pausable") {
                Main.Instance.AudioPlayer.AddPausableEvent(vv);
            }
        }
        yield break;
    }

    /// <summary>
    /// Moves the story without resetting the call stack, so OnAdvanceStory's loop goes on from the
    /// new path with its next line.
    /// </summary>
    IEnumerator cmdDivert(string[] words) {
        if(words.Length != 2) {
            Debug.LogError(">>> divert requires exactly 1 argument");
            yield break;
        }
        Main.Instance.gameState.story.ChoosePathString(words[1].Trim(), false);
    }

    /// <summary>
    /// Counts the named path as visited once more in Ink's visit counts.
    /// </summary>
    IEnumerator cmdSet(string[] words) {
        if(words.Length != 2) {
            Debug.LogError(">>> set requires exactly 1 argument");
            yield break;
        }
        Main.Instance.gameState.story.state.IncrementVisitCount(words[1].Trim());
    }

    /// <summary>
    /// Expects a registered panel name; case doesn't matter.
    /// </summary>
    IEnumerator cmdOpen(string[] words) {
        if(words.Length == 1) {
            Debug.LogError(">>> open requires argument");
            yield break;
        }
        string pname = words[1].Trim().ToLower();
        if(basicPanels.ContainsKey(pname)) {
            basicPanels[pname].Show();
        } else {
            Debug.LogError(">>> open has invalid argument");
            yield break;
        }
    }

    /// <summary>
    /// The last 'in' or 'out' wins, and 'loading' only affects fading in; the command waits until
    /// the fade ends.
    /// </summary>
    IEnumerator cmdFade(string[] words) {
        var wait = new WaitForEndOfFrame();
        bool fadeIn = false;
        bool fromLoading = false;
        for(int i = 1; i < words.Length; i++) {
            string first = words[i].Trim().ToLower();
            if(first == "in") {
                fadeIn = true;
            } else if(first == "out") {
                fadeIn = false;
            } else if(first == "loading") {
                fromLoading = true;
            }
        }

        if(fadeIn) {
            FadePanel.Instance.FadeIn(fromLoading);
        } else {
            FadePanel.Instance.FadeOut(true);
        }

        while(FadePanel.Instance.IsFading) {
            yield return wait;
        }
    }

    /// <summary>
    /// Handles story view arguments in order; 'clear' only makes sure the content bottom exists and
    /// doesn't remove views.
    /// </summary>
    IEnumerator cmdStory(string[] words) {
        for(int i = 1; i < words.Length; i++) {
            string[] args = words[i].Split('=');
            string arg = args[0].Trim().ToLower();

            if(arg == "clear") {
                UpdateContent();
            } else if(arg == "show") {
                ShowStoryView();
            } else if(arg == "force-hide") {
                HideTravelStoryView();
            } else if(arg == "bkg-show") {
                string backgroundName = args[1].ToLower().Trim();
                // The name of the current background is ignored. Unused assets are unloaded and
                // memory collected before the bundle loads, and the wrapper's palette is used only
                // if it allows custom post-processing; otherwise the last persistent palette
                // returns.
                if(backgroundName != lastBackground) {
                    lastBackground = backgroundName;

                    yield return Resources.UnloadUnusedAssets();
                    System.GC.Collect();

                    yield return StartCoroutine(WanderlustAssets.LoadBundleForAsset(ResourceGroup.ArtBackgrounds, backgroundName + ".asset"));
                    ImageWrapper gew = WanderlustAssets.LoadAsset<ImageWrapper>(ResourceGroup.ArtBackgrounds, backgroundName + ".asset");
                    if(gew == null) {
                        Debug.LogError("Can't find wrapper: " + backgroundName);
                    } else {
                        if(gew.Palette != null && gew.CustomPostprocessAllowed()) {
                            Palettes.Instance.SetCurrentPalette(gew.Palette, false, true, false);
                        }
                        else {
                            Palettes.Instance.SetLastPersistentPalette(false);
                        }
                        if(gew.Sprite != null) {
                            ShowTravelStoryViewBackground(gew);
                        }
                        else {
                            Debug.LogErrorFormat("Wrapper {0} has no sprite attached!", backgroundName);
                        }
                    }

                    lastUICommands["bkg"] = string.Format("story \"{0}={1}\"", arg, backgroundName);
                }
            } else if(arg == "bkg-hide") {
                lastBackground = "";
                Palettes.Instance.SetLastPersistentPalette(false);
                HideTravelStoryViewBackground();

                yield return Resources.UnloadUnusedAssets();
                System.GC.Collect();

                lastUICommands["bkg"] = string.Format("story \"{0}\"", arg);
            } else if(arg == "bkg-hide-offset") {
                float offset = float.Parse(args[1]);
                lastBackground = "";
                Palettes.Instance.SetLastPersistentPalette(false);
                HideTravelStoryViewBackground(offset); 

                yield return Resources.UnloadUnusedAssets();
                System.GC.Collect();

                lastUICommands["bkg"] = string.Format("story \"{0}={1}\"", arg, args[1]);
            } else if(arg == "metaanim") {
                lastUICommands["metaanim"] = string.Format("story \"{0}={1}\"", arg, args[1]);

                Image metaBack = storyLayout.backgroundCanvasGroup.GetComponent<Image>();
                Material mat = metaBack.material;

                if(WanderlustPlatform.vertical) {
                    mat.SetFloat("_Effect", 0);
                    mat.SetFloat("_Strength", 0f);
                } else {
                    float time = float.Parse(args[1]);
                    mat.SetFloat("_Effect", 0);
                    mat.SetFloat("_Strength", 0f);

                    yield return new WaitForSeconds(time - 1f);

                    FloatTween tween = new FloatTween();
                    tween.Tween(0f, 1f, 1f);
                    Action<float> Apply = t => {
                        mat.SetFloat("_Effect", t * .75f);
                        mat.SetFloat("_Strength", t * 0f);
                    };

                    while(tween.tweening) {
                        yield return null;
                        Apply(tween.Loop());
                    }
                    Apply(1f);
                }
            } else if(arg == "new-page") {
                // A chevron is waited on only when the last element is text that doesn't directly
                // follow choices; then the view scrolls to the top over 0.75 s.
                if(storyLayout.contentManager.lastStoryElement == StoryViewElementType.Content && storyLayout.contentManager.oneBeforeLastStoryElement != StoryViewElementType.Choices) {
                    var endOfStoryChevron = CreateChevronView();
                    endOfStoryChevron.Render();
                    var wait = new WaitForEndOfFrame();

                    yield return wait;
                    storyLayout.contentManager.UpdateAutoScroll();
                    if(allowFadeOut) {
                        FadePanel.Instance.FadeOut(true);
                        allowFadeOut = false;
                    }
                    while(!chevronButtonClicked) {
                        yield return wait;
                    }
                    yield return wait;
                }
                float duration = 0.75f;
                storyLayout.contentManager.ScrollToTop(duration);
                yield return new WaitForSeconds(duration);
            } else if(arg == "load") {
                // story "load=id": fades in, marks the start as coming from a load so Enter_
                // starts it fresh and saves, reports the start and ends this story with id as the
                // next.
                var wait = new WaitForEndOfFrame();

                FadePanel.Instance.FadeIn(true);
                while(FadePanel.Instance.IsFading) {
                    yield return wait;
                }

                loadingBecauseOfLoadCommand = true;
                Analytics.StartStory(args[1]);
                EndGame_Auto(args[1]);
            } else if(arg == "allow-save") {
                // Saving is allowed only for '1' or 'true'; any other value forbids it.
                forbidSaving = !(args[1] == "1" || args[1] == "true");
            }
        }
    }

    /// <summary>
    /// Waits one frame and scrolls first. Then 'wait for traveltext' waits until its entry is
    /// completed, 'wait for stop' until no movement remains, and 'wait for click [type]' on a
    /// chevron when the last element is text; 'wait &lt;seconds&gt; [-&gt;divert]' waits and then
    /// jumps with AdvanceStory when a divert is given.
    /// </summary>
    IEnumerator cmdWait(string[] words) {
        yield return new WaitForEndOfFrame();
        storyLayout.contentManager.UpdateAutoScroll();

        if(words.Length >= 2) {
            if(words[1] == "for") {
                if(words.Length > 2) {
                    if(words[2] == "traveltext") {
                        Debug.Log("waiting for traveltext...");
                        var waitForTraveltextData = new WaitForTraveltextData();
                        waitForTraveltextList.Add(waitForTraveltextData);
                        WaitForEndOfFrame wait = new WaitForEndOfFrame();
                        var heldInkRunningCounter = new List<string>(inkRunningCounter); // the trip runs ink for its texts meanwhile
                        var heldState = story.state.jsonToken; // and the story goes on from here after
                        inkRunningCounter.Clear();
                        while(!waitForTraveltextData.waitComplete) {
                            yield return wait;
                        }
                        var tripVisits = story.visitCounts; // the travel texts' visits stay counted
                        story.state.jsonToken = heldState;
                        var heldVisits = story.visitCounts;
                        // For a knot at 2 visits in the held state and 5 after the trip, three
                        // increments bring it back to 5; counts already equal or higher are left
                        // alone.
                        foreach(var kv in tripVisits)
                            for(int i = heldVisits.TryGetValue(kv.Key, out var n) ? n : 0; i < kv.Value; i++)
                                story.state.IncrementVisitCount(kv.Key);
                        inkRunningCounter.AddRange(heldInkRunningCounter);
                        waitForTraveltextList.Remove(waitForTraveltextData);
                        Debug.Log("waiting for traveltext complete");
                    } else if(words[2] == "stop") {
                        WaitForEndOfFrame wait = new WaitForEndOfFrame();
                        var heldInkRunningCounter = new List<string>(inkRunningCounter); // the trip runs ink to complete meanwhile
                        inkRunningCounter.Clear();
                        // Polls until the PathMovement component is gone.
                        while(GetComponent<PathMovement>()) {
                            yield return wait;
                        }
                        inkRunningCounter.AddRange(heldInkRunningCounter);
                        Debug.Log("waiting for stop complete");
                    } else if(words[2] == "click" && storyLayout.contentManager.lastStoryElement == StoryViewElementType.Content) {
                        var wait = new WaitForEndOfFrame();
                        var chevron = CreateChevronView();
                        if(words.Length > 3) {
                            // The optional fourth word is the numeric chevron type.
                            chevron.SetChevronType((ChevronType)int.Parse(words[3]));
                        }
                        Debug.Log("[chevron] waiting for click");
                        chevron.Render();
                        yield return wait;
                        storyLayout.contentManager.UpdateAutoScroll();
                        while(!chevronButtonClicked) {
                            yield return wait;
                        }
                        Debug.Log("[chevron] continuing: clicked");
                        yield return wait;
                        storyLayout.contentManager.StartThread();
                    }
                }
            } else {
                // 'wait 2 ->next' waits 2 s, then jumps to next; a third word not starting with
                // '->' is logged.
                float time = float.Parse(words[1]);
                yield return new WaitForSeconds(time);
                if(words.Length == 3) {
                    string dest = words[2];
                    if(dest.StartsWith("->")) {
                        Debug.Log("#wait starts divert " + dest);
                        dest = dest.Substring(2);
                        AdvanceStory(dest);
                    } else {
                        Debug.Log("invalid argument to #wait: " + words[2]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 'none' hides the markers and keeps the location, '.' keeps location and markers as they are,
    /// and anything else moves the normal marker. An optional third word sets the location text in
    /// the UI.
    /// </summary>
    IEnumerator cmdPlayerLocation(string[] words) {
        if(words.Length >= 2) {
            if(words[1] == "none") {
                SetPlayerLocation(this.playerLocation, false, false);
            } else if(words[1] != ".") {
                Vector2 loc = GetLatLonFromString(words[1]);
                SetPlayerLocation(loc, false, true);
            }
        }

        if(words.Length >= 3) {
            Player.Instance.SetUILocation(words[2]);
        }

        yield break;
    }

    /// <summary>
    /// Usage: playerlocationslow &lt;location&gt; &lt;speed&gt;; the move runs as its own
    /// coroutine, so the command returns at once.
    /// </summary>
    IEnumerator cmdPlayerLocationSlow(string[] words) {
        if(words.Length >= 3) {
            StartCoroutine(cmdPlayerLocationSlow_(GetLatLonFromString(words[1]), float.Parse(words[2])));
        }

        yield break;
    }

    IEnumerator cmdPlayerLocationSlow_(Vector2 dest, float speed) {
        // Duration is 1000 times the straight lat/lon distance in degrees divided by speed, so 5
        // degrees at speed 100 takes 50 s.
        float secs = 1000f * Vector2.Distance(this.playerLocation, dest) / speed;
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        Vector2Tween mover = new Vector2Tween();
        mover.Tween(this.playerLocation, dest, secs);
        while(mover.tweening) {
            mover.Loop();
            SetPlayerLocation(mover.currentValue, false, true);
            yield return wait;
        }
        SetPlayerLocation(dest, false, true);
        Debug.Log("cmdPlayerLocationSlow_ finished");
    }

    /// <summary>
    /// 'centermap preset &lt;name&gt; [params]' applies a camera preset, while 'centermap
    /// &lt;dist&gt; &lt;loc&gt; [locs or params]' centres at once on the average of all locations.
    /// Extra words that aren't camera parameters count as locations, so 'centermap 3 0,0 10,20'
    /// centres on (5, 10). Latitude is limited to ±60, and mapCenter records the centre.
    /// </summary>
    IEnumerator cmdCenterMap(string[] words) {
        if(words.Length >= 3 && words[1] == "preset") {
            GlobeCamera cam = worldCamera.GetComponent<GlobeCamera>();
            NewGlobeCameraParams prms = GlobeCamera.GetPreset(words[2]);
            for(int i = 3; i < words.Length; i++) {
                ParseCameraParam(prms, words[i]);
            }
            prms.forceUniformZoomLevel = -1;

            cam.SetParameters(prms, immediate: true);
        } else if(words.Length >= 3) {
            NewGlobeCameraParams camParams = ScriptableObject.CreateInstance<NewGlobeCameraParams>();
            camParams.allowAutoCorrection = true;
            camParams.disableAutoTranslation = false;
            camParams.interactive = false;
            camParams.enforceVertZoom = -1f;
            camParams.rot = Vector3.zero;
            camParams.transl = Vector3.zero;
            camParams.vertDistMult = 1f;

            int locationCount = 1;
            float dist = float.Parse(words[1]);
            Vector2 loc = GetLatLonFromString(words[2]);
            for(int i = 3; i < words.Length; i++) {
                if(!ParseCameraParam(camParams, words[i])) {
                    loc += GetLatLonFromString(words[i]);
                    locationCount++;
                }
            }
            loc /= locationCount;

            map.constraintPositionEnabled = false;
            camParams.dist = dist;
            camParams.latlon = loc;
            camParams.rot = Vector3.zero;
            // The layout's centre offset scales with distance, so the framing stays the same at
            // every zoom.
            camParams.transl += new Vector3(dist * storyLayout.camCenterOffset.x, dist * storyLayout.camCenterOffset.y);
            camParams.minLatLon = new Vector2(-60, -180);
            camParams.maxLatLon = new Vector2(60, 180);
            camParams.forceUniformZoomLevel = -1;
            camParams.interactive = false;

            worldCamera.GetComponent<GlobeCamera>().SetParameters(camParams, immediate: true);
            mapCenter = loc;
        } else {
            Debug.LogError(">>> centermap has invalid argument");
        }
        yield break;
    }

    /// <summary>
    /// Applies one camera option and returns true, or returns false so the caller reads the word as
    /// a location; translation values add to what is already there.
    /// </summary>
    private bool ParseCameraParam(NewGlobeCameraParams cameraParams, string word) {
        if(word == "no-correction") {
            cameraParams.allowAutoCorrection = false;
        } else if(word == "no-translation") {
            cameraParams.disableAutoTranslation = true;
        } else if(word.StartsWith("translation-x:")) {
            cameraParams.transl.x += float.Parse(word.Substring("translation-x:".Length));
        } else if(word.StartsWith("translation-y:")) {
            cameraParams.transl.y += float.Parse(word.Substring("translation-y:".Length));
        } else if(word.StartsWith("enforce-vert-zoom:")) {
            cameraParams.enforceVertZoom = float.Parse(word.Substring("enforce-vert-zoom:".Length));
        } else return false;
        return true;
    }

    /// <summary>
    /// Animated version of centermap: 'centermapslow &lt;dist&gt; &lt;time&gt; &lt;loc&gt; ...' or
    /// 'centermapslow preset &lt;name&gt; &lt;time&gt; ...'. Unlike centermap, the location form
    /// doesn't set vertDistMult, the latitude limits, the zoom level or interactivity beyond the
    /// defaults set here.
    /// </summary>
    IEnumerator cmdCenterMapSlow(string[] words) {
        if(words.Length >= 4 && words[1] == "preset") {
            GlobeCamera cam = worldCamera.GetComponent<GlobeCamera>();
            float time = float.Parse(words[3]);
            NewGlobeCameraParams prms = GlobeCamera.GetPreset(words[2]);
            for(int i = 4; i < words.Length; i++) {
                ParseCameraParam(prms, words[i]);
            }
            cam.AnimateTo(prms, time);
        } else if(words.Length >= 4) {
            NewGlobeCameraParams camParams = ScriptableObject.CreateInstance<NewGlobeCameraParams>();
            camParams.allowAutoCorrection = true;
            camParams.disableAutoTranslation = false;
            camParams.interactive = false;
            camParams.enforceVertZoom = -1f;
            camParams.rot = Vector3.zero;
            camParams.transl = Vector3.zero;

            int locationCount = 1;
            float dist = float.Parse(words[1]);
            float time = float.Parse(words[2]);
            Vector2 loc = GetLatLonFromString(words[3]);
            for(int i = 4; i < words.Length; i++) {
                if(!ParseCameraParam(camParams, words[i])) {
                    loc += GetLatLonFromString(words[i]);
                    locationCount++;
                }
            }
            loc /= locationCount;

            map.constraintPositionEnabled = false;
            camParams.dist = dist;
            camParams.latlon = loc;
            camParams.transl += new Vector3(dist * storyLayout.camCenterOffset.x, dist * storyLayout.camCenterOffset.y);

            worldCamera.GetComponent<GlobeCamera>().AnimateTo(camParams, time);
            mapCenter = loc;
        } else {
            Debug.LogError(">>> centermapslow has invalid argument");
        }
        yield break;
    }

    /// <summary>
    /// A negative angle turns the constraint off; otherwise the map is held within that angle of
    /// mapCenter.
    /// </summary>
    IEnumerator cmdMapConstraint(string[] words) {
        float angle = float.Parse(words[1]);
        if(angle >= 0) {
            map.constraintPositionEnabled = true;
            map.constraintPosition = Conversion.GetSpherePointFromLatLon(mapCenter);
            map.constraintAngle = angle;
        } else {
            map.constraintPositionEnabled = false;
        }
        yield break;
    }

    /// <summary>
    /// Usage: showroute &lt;object&gt; [as &lt;name&gt; [reversed]] [key:value ...]. The route is
    /// recorded for replay under its shown name before it is validated, redrawn after any old one
    /// is hidden, and child labels marked to show with the route are shown with it, immediately
    /// when the route's duration is 0. 'reversed' is read only after an 'as' name.
    /// </summary>
    IEnumerator cmdShowPathObj(string[] words) {
        if(words.Length < 2) {
            yield break;
        }
        bool renameTo = words.Length >= 4 && words[2] == "as";
        bool reversed = words.Length >= 5 && words[4] == "reversed";
        string t = renameTo ? words[3] : words[1];
        string objName = words[1];

        lastRouteCommands[t] = lastCommand;

        GameObject g = GameObject.Find(objName);
        if(g == null) {
            Debug.LogError("invalid mappath object name: " + objName);
            yield break;
        }
        MapPath mp = g.GetComponent<MapPath>();
        if(mp == null) {
            Debug.LogError("invalid mappath object name: " + objName);
            yield break;
        }

        LineSettings settings = mp.settings;

        // Options start after the object name, the 'as' name or 'reversed', whichever comes last.
        for(int i = reversed ? 5 : renameTo ? 4 : 2; i < words.Length; i++) {
            string[] split = words[i].Split(':');
            settings.Parse(split[0], split[1]);
        }

        HidePath(t);
        PathDesc desc = ShowPath(t, mp, settings, reversed);

        var labels = mp.GetComponentsInChildren<MapPathLabel>();
        foreach(MapPathLabel d in labels) {
            // Vertical platforms skip labels not marked for the vertical layout.
            if(WanderlustPlatform.vertical && !d.settings.showInVerticalLayout)
                continue;
            DescSettings labelSettings = d.settings;
            if(labelSettings.showWithRoute) {
                d.mapPath = mp;
                labelSettings.attachedToPath = t;
                labelSettings.immediate = settings.duration == 0f;

                ShowPathDescription(d.name, d, labelSettings, desc);
            }
        }
    }

    /// <summary>
    /// Usage: showlabel &lt;object&gt; [as &lt;name&gt;] [key:value ...]. A name not found directly
    /// is searched among the MapPathLabels under '/Locations'. Labels aligned to a path register
    /// that path's description in Paths if missing, and an earlier label with the shown name is
    /// hidden first.
    /// </summary>
    IEnumerator cmdShowLabel(string[] words) {
        if(words.Length < 2) {
            yield break;
        }
        bool renameTo = words.Length >= 4 && words[2] == "as";
        string t = renameTo ? words[3] : words[1];
        string objName = words[1];
        lastLabelCommands[t] = lastCommand;

        GameObject g = GameObject.Find(objName);
        if(g == null) {
            Debug.LogFormat("Can't find mappathlabel object name: '{0}'", objName);
            GameObject locations = GameObject.Find("/Locations");
            if(locations == null) {
                Debug.LogErrorFormat("Can't find object '/Locations' - is story scene loaded?");
                yield break;
            }

            MapPathLabel[] labelsall = locations.GetComponentsInChildren<MapPathLabel>();
            foreach(MapPathLabel l in labelsall) {
                if(l.name == objName) {
                    g = l.gameObject;
                    break;
                } else {
                    Debug.LogFormat("Comparison of {0} and {1} is {2}", l.name, objName, l.name.CompareTo (objName));
                    if(objName.Contains("train")) {
                        string a = "";
                        string b = "";
                        for(int i = 0; i < l.name.Length; i++) {
                            a += (int)l.name[i] + " ";
                        }
                        for(int i = 0; i < objName.Length; i++) {
                            b += (int)objName[i] + " ";

                        }
                        Debug.Log("1: " + a);
                        Debug.Log("2: " + b);
                    }
                }
            }

            if(g == null) {
                Debug.LogErrorFormat("invalid mappathlabel object name: '{0}'.", objName);
                yield break;
            }
        }
        MapPathLabel label = g.GetComponent<MapPathLabel>();

        if(label == null) {
            Debug.LogErrorFormat("invalid mappathlabel object name: '{0}'", objName);
            yield break;
        }

        HidePath(t);
        if(label == null) {
            Debug.LogError("Very strange occurence.");
        }
        DescSettings settings = label.settings;
        if(label.alignment == LabelAlignment.AlignToPathByFraction || label.alignment == LabelAlignment.AlignToPathByLocation) {
            if(!Paths.ContainsKey(label.mapPath.name)) {
                Paths[label.mapPath.name] = label.mapPath.desc;
            }
            settings.attachedToPath = label.mapPath.name;
        }

        for(int i = renameTo ? 4 : 2; i < words.Length; i++) {
            string[] split = words[i].Split(':');
            settings.Parse(split[0], split[1]);
        }

        ShowPathDescription(t, label, settings, null);
    }

    IEnumerator cmdAddLabel(string[] words) {
        AddElementToCustomPathCommand(lastCommand);
        if(words.Length != 3) {
            Debug.LogError("Format is: addlabel @label \"text\"");
            yield break;
        }
        string id = words[1];
        string text = words[2];
        AddPathDescription(id, text);
    }

    /// <summary>
    /// Usage: hidelabels [keepalive] [names...]. With no names every container is affected and the
    /// label replay list is cleared; otherwise only containers with those GameObject names and
    /// their entries. keepalive hides the attached widget for good; without it the attached map
    /// widget is destroyed and the container despawned.
    /// </summary>
    IEnumerator cmdHideLabels(string[] words) {
        ChoiceGroupContainerView[] containers = FindObjectsOfType(typeof(ChoiceGroupContainerView)) as ChoiceGroupContainerView[];

        int pathCommandsStart = 1;
        bool keepAlive = false;
        if(words.Length > 1 && words[1] == "keepalive") {
            pathCommandsStart = 2;
            keepAlive = true;
        }
        List<string> pathCommands = new List<string>();
        for(int i = pathCommandsStart; i < words.Length; i++) {
            pathCommands.Add(words[i]);
        }

        if(pathCommands.Count() > 0) {
            foreach(string pathCommand in pathCommands) {
                lastLabelCommands.Remove(pathCommand);
            }
        } else {
            lastLabelCommands.Clear();
        }

        for(int i = 0; i < containers.Length; i++) {
            ChoiceGroupContainerView container = containers[i];
            if(pathCommands.Count == 0 || pathCommands.Contains(container.name)) {
                if(keepAlive) {
                    container.GetComponent<UIAttacher>().attach.GetComponent<DescriptionWidget>().HideForever();
                } else {
                    if(container && container.GetComponent<UIAttacher>() && container.GetComponent<UIAttacher>().attach && container.GetComponent<UIAttacher>().attach.GetComponent<MapAttacher>()) {
                        DestroyImmediate(container.GetComponent<UIAttacher>().attach.gameObject);
                        if(container && container.gameObject) {
                            ObjectPool.Despawn(container.transform);
                        }
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Usage: showpath &lt;name&gt; &lt;location&gt;...; locations that resolve to zero are
    /// dropped, and the route uses currentLineSettings.
    /// </summary>
    IEnumerator cmdShowPath(string[] words) {
        AddElementToCustomPathCommand(lastCommand);

        string t = words[1];
        string objName = t;
        HidePath(objName);
        List<Vector2> loc = new List<Vector2>();
        for(int i = 2; i < words.Length; i++) {
            Vector2 location = GetLatLonFromString(words[i]);
            if(location != Vector2.zero)
                loc.Add(location);
        }
        ShowPath(t, loc);
        yield break;
    }

    /// <summary>
    /// Usage: showpathdesc &lt;path&gt; &lt;fraction or location&gt; "text" [group]. A number
    /// places the label at that fraction of the path, and a location that resolves to zero is
    /// skipped; these labels are shown during travel.
    /// </summary>
    IEnumerator cmdShowPathDesc(string[] words) {
        AddElementToCustomPathCommand(lastCommand);
        string choiceTag = null;
        if(words.Length > 4) {
            choiceTag = words[4];
        }
        string pathName = words[1];
        float floatLoc;
        if(float.TryParse(words[2], out floatLoc)) {
            ShowPathDescription(pathName, floatLoc, words[3], choiceTag, true);
        } else {
            Vector2 locationOfInterest = GetLatLonFromString(words[2]);
            if(locationOfInterest != Vector2.zero)
                ShowPathDescription(pathName, locationOfInterest, words[3], choiceTag, true);
        }
        yield break;
    }

    /// <summary>
    /// Clears the whole custom command list, not only the named paths, then hides each named route
    /// and drops its replay entry.
    /// </summary>
    IEnumerator cmdHidePath(string[] words) {
        ResetCustomPathCommand();

        for(int i = 1; i < words.Length; i++) {
            HidePath(words[i]);
            lastRouteCommands.Remove(words[i]);
        }
        yield break;
    }

    /// <summary>
    /// Starts the custom list afresh with this command, then sets currentLineSettings from defaults
    /// plus the key:value options.
    /// </summary>
    IEnumerator cmdPathParams(string[] words) {
        ResetCustomPathCommand();
        AddElementToCustomPathCommand(lastCommand);
        LineSettings settings = new LineSettings();
        for(int i = 1; i < words.Length; i++) {
            string[] split = words[i].Split(':');
            settings.Parse(split[0], split[1]);
        }
        currentLineSettings = settings;
        yield break;
    }

    /// <summary>
    /// Replaces currentDescSettings with defaults plus the key:value options; recorded so a replay
    /// restores it before the labels that follow.
    /// </summary>
    IEnumerator cmdPathDescParams(string[] words) {
        AddElementToCustomPathCommand(lastCommand);
        DescSettings settings = new DescSettings();

        for(int i = 1; i < words.Length; i++) {
            string[] split = words[i].Split(':');
            settings.Parse(split[0], split[1]);
        }

        currentDescSettings = settings;
        yield break;
    }

    /// <summary>
    /// Reversed copy of a path, stored as '&lt;name&gt;_backwards' and reused on later calls; it
    /// has no route object, and the original must exist.
    /// </summary>
    PathDesc GetPathBackwards(string pathName) {
        string newName = pathName + "_backwards";
        if(Paths.ContainsKey(newName)) {
            return Paths[newName];
        }
        PathDesc value = Paths[pathName];
        PathDesc newValue = new PathDesc(value.settings, value.latlons.Reverse().ToArray());
        Paths[newName] = newValue;
        Debug.Log("Using backward path named " + newName);
        return newValue;
    }

    /// <summary>
    /// Applies one key:value option to a movement. 'from' and 'to' read the full word after the
    /// key, so a location containing ':' keeps it, and they use movement.path, so 'path' must come
    /// before them. For example, duration:2,30 gives 2.5.
    /// </summary>
    private void cmdMovePlayerOnPath_ParseArg(PathMovement movement, string arg, string[] args, string word) {
        if(arg == "path") {
            movement.path = Paths[args[1]];
        } else if(arg == "path-backwards") {
            movement.path = GetPathBackwards(args[1]);
        } else if(arg == "speed") {
            movement.speed = float.Parse(args[1]);
        } else if(arg == "numoftexts") {
            movement.numoftexts = float.Parse(args[1]);
        } else if(arg == "duration") {
            string[] durationsecs = args[1].Split(',');
            if(durationsecs.Length == 1) {
                movement.duration = float.Parse(args[1]);
            } else if(durationsecs.Length == 2) {
                movement.duration = float.Parse(durationsecs[0]) + (float.Parse(durationsecs[1]) / 60f);
            }
        } else if(arg == "oncomplete") {
            movement.onComplete = args[1];
        } else if(arg == "oncompletechoice") {
            movement.onCompleteChoice = (args[1] == "true" || args[1] == "1");
        } else if(arg == "from") {
            movement.from = movement.path.GetFractionOfPath(word.Substring(5));
        } else if(arg == "to") {
            movement.to = movement.path.GetFractionOfPath(word.Substring(3));
        } else if(arg == "cam") {
            // One preset fixes the camera for the whole trip; two give start and end keys.
            if(args.Length == 2) {
                movement.camParams.Add(new CameraKey {
                    t = 0,
                    camparams = GlobeCamera.GetPreset(args[1])
                });
            } else if(args.Length == 3) {
                movement.camParams.Add(new CameraKey {
                    t = 0,
                    camparams = GlobeCamera.GetPreset(args[1])
                });
                movement.camParams.Add(new CameraKey {
                    t = 1,
                    camparams = GlobeCamera.GetPreset(args[2])
                });
            }
        } else if(arg == "camkey") {
            if(args.Length >= 3) {
                string key = args[1];
                string preset = args[2];
                // A key stored with t -1 and the location name instead of a fraction.
                movement.camParams.Add(new CameraKey {
                    t = -1,
                    loc = key,
                    camparams = GlobeCamera.GetPreset(preset)
                });
            }
        } else if(arg == "onchoices") {
            movement.onChoices = args[1];
        } else if(arg == "ontraveltext") {
            movement.onTravelText = args[1];
        } else if(arg == "no-init") {
            movement.startNow = false;
        } else if(arg == "lock-camera") {
            movement.lockCamera = true;
            Debug.Log("Lock camera");
        } else if(arg == "unlock-camera") {
            movement.lockCamera = false;
            Debug.Log("Unlock camera");
        }
    }

    /// <summary>
    /// Usage: moveplayeronpath key:value ...; every existing movement is removed with
    /// DestroyImmediate so GetComponent no longer finds it, the options are applied to a new one in
    /// order, and Init runs last.
    /// </summary>
    IEnumerator cmdMovePlayerOnPath(string[] words) {
        PathMovement mov;
        while((mov = this.gameObject.GetComponent<PathMovement>()) != null) {
            DestroyImmediate(mov);
        }

        PathMovement movement = this.gameObject.AddComponent<PathMovement>();
        movement.startNow = true;
        for(int i = 1; i < words.Length; i++) {
            string[] item = words[i].Split(':');
            string first = item[0].Trim().ToLower();

            cmdMovePlayerOnPath_ParseArg(movement, first, item, words[i]);
        }

        movement.Init();

        Debug.LogFormat("PathMovement.MovePlayerOnPath: duration {0} currentdist {1} currentloc {2} from {3} to {4}",
            movement.duration, movement.CurrentDist / 1000, movement.CurrentPos, movement.from, movement.to);
        yield break;
    }

    /// <summary>
    /// Adjusts the running movement and does nothing without one. Unless the first option is
    /// no-recalc, 'from' is reset to the player's current position. forward:&lt;km&gt; skips ahead
    /// and must come before maintainspeed, which takes the skipped time off the duration and adds
    /// it to the player's clock. block and block-flow pause without a restart; otherwise a changed
    /// span without a given duration scales the duration, and the movement restarts.
    /// </summary>
    IEnumerator cmdChangeMove(string[] words) {
        PathMovement movement = this.gameObject.GetComponent<PathMovement>();
        if(movement == null) {
            yield break;
        }
        movement.startNow = true;

        float timePassedBefore = (movement.CurrentPos - movement.from) / (movement.to - movement.from) * movement.duration;
        Debug.LogFormat("{6} PathMovement.ChangeMove (before): duration {0} currentdist {1} currentloc {2} from {3} to {4} timePassed {5}",
            movement.duration, movement.CurrentDist / 1000, movement.CurrentPos, movement.from, movement.to, timePassedBefore, Player.Instance.playerState.GetTimeString());

        float originalFrom = movement.from;
        float originalTo = movement.to;

        float forwardMovementTime = 0f;

        bool durationChange = false;
        bool durationGiven = false;
        bool restart = true;
        bool recalcDuration = true;
        for(int i = 1; i < words.Length; i++) {
            string[] item = words[i].Split(':');
            string first = item[0].Trim().ToLower();

            // Runs before the first option is parsed, so a 'from:' option can still override it.
            if(i == 1 && first != "no-recalc") {
                movement.from = movement.path.GetFractionOfPath(Main.Instance.gameState.playerLocation);
            }

            if(first == "from" || first == "to") {
                durationChange = true;
            } else if(first == "duration") {
                durationGiven = true;
            }

            cmdMovePlayerOnPath_ParseArg(movement, first, item, words[i]);

            if(first == "path") {
                movement.from = movement.path.GetFractionOfPath(Main.Instance.gameState.playerLocation);
            } else if(first == "forward") {
                float prevDist = movement.CurrentDist;
                // For length 100000, CurrentDist 20000 and forward:10 the new distance is 30000,
                // so newT is 0.3, clamped to the finish fraction. With CurrentPos 0.2, duration
                // 10, to 1 and originalFrom 0, the skipped time is 10 x 0.1 / 1 = 1.
                float forwardDist = float.Parse(item[1]) * 1000f;
                float newDist = (prevDist + forwardDist);
                float newT = Mathf.Clamp(newDist / movement.path.length, 0f, movement.GetPathFinishFraction());
                Debug.LogFormat("forward: newDist {0} newT {1}", newDist / 1000, newT);
                float coveredPartOfTheRoute = newT - movement.CurrentPos;
                forwardMovementTime = movement.duration * coveredPartOfTheRoute / (movement.to - originalFrom);
                if(movement.numoftexts > 0) {
                    // Texts still to come are scaled by the share of the original span left after
                    // the jump.
                    movement.numoftexts = (movement.numoftexts - 1) * (movement.to - newT) / (originalTo - originalFrom);
                    Debug.Log("Texts left: " + movement.numoftexts);
                }
                movement.from = newT;
                durationChange = true;
            } else if(first == "end") {
                movement.ForceFinish();
            } else if(first == "maintainspeed") {
                Debug.Log("[maintainspeed] forwardMovementTime is " + forwardMovementTime);
                movement.duration -= forwardMovementTime;
                Player.Instance.playerState.AddTime(forwardMovementTime);
            } else if(first == "block") {
                bool doBlock = item[1].Trim() == "true";
                movement.from = originalFrom;
                movement.pausedByScript = doBlock;
                restart = false;
            } else if(first == "block-flow") {
                bool doBlock = item[1].Trim() == "true";
                movement.from = originalFrom;
                movement.flowPaused = doBlock;
                restart = false;
            } else if(first == "no-recalc") {
                recalcDuration = false;
            }
        }

        if(durationChange && !durationGiven && recalcDuration) {
            // A trip from 0 to 1 lasting 10 with from moved to 0.4 gives factor 0.6 and duration
            // 6.
            float factor = (movement.to - movement.from) / (originalTo - originalFrom);
            Debug.Log("Duration was " + movement.duration + ", now is " + movement.duration * factor);
            movement.duration = movement.duration * factor;
        }
        if(restart && recalcDuration && movement.startNow) {
            movement.Reinit();
        }

        float timePassedAfter = (movement.CurrentPos - movement.from) / (movement.to - movement.from) * movement.duration;
        Debug.LogFormat("{6} PathMovement.ChangeMove (after): duration {0} currentdist {1} currentloc {2} from {3} to {4} timePassed {5}",
            movement.duration, movement.CurrentDist / 1000, movement.CurrentPos, movement.from, movement.to, timePassedAfter, Player.Instance.playerState.GetTimeString());
    }

    FloatTween fovTween = new FloatTween();
    /// <summary>
    /// Usage: changezoom to:&lt;x&gt; time:&lt;seconds&gt;. x maps linearly to field of view 27.7 -
    /// 26.7x, so 0 gives 27.7 and 1 gives 1. With time 0 it applies at once; otherwise each frame
    /// adds the full change times deltaTime over time, clamped so it lands exactly on the target.
    /// Tiles are shown only when the target is above 0.7.
    /// </summary>
    IEnumerator cmdChangeZoom(string[] words) {
        fovTween.Stop();
        float from = Main.Instance.gameState.worldCamera.fieldOfView;
        float to = from;
        float time = 0f;
        for(int i = 1; i < words.Length; i++) {
            string[] item = words[i].Split(':');
            string first = item[0].Trim().ToLower();

            if(first == "to") {
                to = 27.7f + float.Parse(item[1]) * -26.7f;
            } else if(first == "time") {
                time = float.Parse(item[1]);
            }
        }
        if(time == 0) {
            Main.Instance.gameState.worldCamera.fieldOfView = to;
        } else {
            WaitForEndOfFrame wait = new WaitForEndOfFrame();
            float lastValue = from;
            while(lastValue != to) {
                float step = (to - from) * Time.deltaTime / time;
                float newCamFov = Mathf.Clamp(lastValue + step, Mathf.Min(from, to), Mathf.Max(from, to));
                Main.Instance.gameState.worldCamera.fieldOfView = newCamFov;
                lastValue = newCamFov;
                yield return wait;
            }
        }
        WorldMapGlobe.instance.showTiles = to > 0.7f;
    }

    /// <summary>
    /// Applies packing panel options in order; flags read '1' or 'true' as on, and 'bag' also
    /// clears the bag header.
    /// </summary>
    IEnumerator cmdPacking(string[] words) {
        PackingPanel pp = Main.Instance.gameState.packingPanel;
        for(int i = 1; i < words.Length; i++) {
            string[] kvp = words[i].Split('=');
            string kk = kvp[0].Trim().ToLower();
            if(kk == "show") {
                pp.Show();
            } else if(kk == "show-in-single-pane") {
                pp.Show(true);
            } else if(kk == "hide") {
                pp.Hide();
            } else if(kk == "button") {
                pp.EnableInventoryButton(kvp[1] == "1" || kvp[1] == "true");
            } else if(kk == "full") {
                pp.EnableFullInventory(kvp[1] == "1" || kvp[1] == "true");
            } else if(kk == "start-divert") {
                pp.divertOnStart = kvp[1];
            } else if(kk == "take-divert") {
                pp.divertOnTake = kvp[1];
            } else if(kk == "remove-divert") {
                pp.divertOnRemove = kvp[1];
            } else if(kk == "replace-only") {
                pp.replaceOnly = (kvp[1] == "1" || kvp[1] == "true");
            } else if(kk == "bag") {
                pp.SetInventoryBagType(kvp[1]);
                pp.bagHeader = "";
            } else if(kk == "bag-available") {
                if(kvp[1] == "clear") {
                    availableBags.Clear();
                }
                else {
                    availableBags.Add(kvp[1]);
                }
            } else if(kk == "bag-divert") {
                string[] psplit = kvp[1].Split(',');
                pp.divertOnBagChange[psplit[0]] = psplit[1];
            } else if(kk == "single-header") {
                pp.singleHeader = kvp[1];
            } else if(kk == "bag-header") {
                pp.bagHeader = kvp[1];
            }
        }
        yield break;
    }

    /// <summary>
    /// Category id given to items added after it.
    /// </summary>
    string lastInventoryCategory = "";
    /// <summary>
    /// Forms: 'list clear', 'backpack clear', 'category &lt;id&gt; &lt;name&gt;', 'item &lt;id&gt;
    /// &lt;name&gt; &lt;size&gt; [required|extra|inactive]...', 'take &lt;id&gt;' and 'remove
    /// &lt;id&gt;'. Required items are taken as soon as they are added, and unknown forms do
    /// nothing.
    /// </summary>
    IEnumerator cmdInventory(string[] words) {
        switch(words[1].Trim()) {
            case "list": {
                    if(words[2].Trim() == "clear") {
                        Player.Instance.playerState.inventoryList.Clear();
                        Player.Instance.playerState.inventoryCategories.Clear();
                    }
                    break;
                }
            case "backpack": {
                    if(words[2].Trim() == "clear") {
                        Player.Instance.playerState.backpackList.Clear();
                        Player.Instance.playerState.currentBackpackSize = 0;
                    }
                    break;
                }
            case "category": {
                    InventoryCategory category = new InventoryCategory();
                    category.id = words[2].Trim();
                    category.name = words[3];
                    lastInventoryCategory = category.id;
                    Player.Instance.playerState.inventoryCategories.Add(category);
                    break;
                }
            case "item": {
                    if(words.Length >= 5) {
                        InventoryItem item = new InventoryItem();
                        item.id = words[2].Trim();
                        item.categoryId = lastInventoryCategory;
                        item.name = words[3].Trim();
                        item.size = int.Parse(words[4]);
                        for(int i = 5; i < words.Length; i++) {
                            string s = words[i];
                            if(s == "required") {
                                item.required = true;
                            } else if(s == "extra") {
                                item.extraDescription = true;
                            } else if(s == "inactive") {
                                item.inactive = true;
                            }
                        }
                        Player.Instance.playerState.inventoryList.Add(item);
                        if(item.required) {
                            Player.Instance.playerState.TakeItem(item.id);
                        }
                    }
                    break;
                }
            case "take": {
                    string itemId = words[2].Trim();
                    Player.Instance.playerState.TakeItem(itemId);
                    break;
                }
            case "remove": {
                    string itemId = words[2].Trim();
                    Player.Instance.playerState.RemoveItem(itemId);
                    break;
                }
            default:
                break;
        }
        yield break;
    }

    /// <summary>
    /// Each argument's part before '=' names a timeline under 'easy/'; all go into one animator
    /// that plays them together and destroys itself when stopped. A missing resource ends the
    /// command before anything plays.
    /// </summary>
    IEnumerator cmdEasyAnim(string[] words) {
        EasyAnimator animator = null;
        for(int i = 1; i < words.Length; i++) {
            string k = words[i].Split('=')[0].Trim();
            EasyTimeline t = Resources.Load<EasyTimeline>("easy/" + k);
            if(t == null) {
                Debug.LogError("Can't find resource: easy/" + k);
                yield break;
            }
            EasyTimeline tim = Instantiate(t);
            if(!animator) {
                animator = new GameObject("[easy-animator]", typeof(EasyAnimator)).GetComponent<EasyAnimator>();
            }
            animator.timelines.Add(tim);
        }

        animator.destroyOnStop = true;
        animator.PlayAll();
    }

    /// <summary>
    /// Opens the first argument with the system URL handler.
    /// </summary>
    IEnumerator cmdOpenLink(string[] words) {
        Application.OpenURL(words[1].Trim());
        yield break;
    }
    /// <summary>
    /// Opens the ad link only when the shared ad button data says it is shown.
    /// </summary>
    IEnumerator cmdOpenAd(string[] words) {
        if(PribeNexServices.adButtonData.Show) {
            Application.OpenURL(PribeNexServices.adButtonData.Link);
        }
        yield break;
    }
}

/*
 * Holds the user settings: volumes, text speeds, window mode, resolution, display toggles,
 * analytics consent and special tags. It applies them to the FMOD buses and the screen and saves
 * them through PlayerSaveManager. Start sets defaults from the current display and applies them
 * without saving. A coroutine then waits for authentication, loads the "settings" and "persistent"
 * files into the backing fields and applies again with the resolution forced. Each public setter
 * writes its field and calls ApplySettings, which also saves. Update reconciles the windowed flag
 * whenever the focused window's real mode differs from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using FMODUnity;
using FMOD.Studio;
using UnityEngine;
using System.Linq;
using EasyMobile;

public class Settings : MonoSingleton<Settings> {
    #region Tags

    /// <summary>
    /// Not serialized by Unity. Tags persist as one '|'-joined string under the persistent/ key
    /// prefix.
    /// </summary>
    [NonSerialized] [HideInInspector] public List<string> specialTags = new List<string>();

    /// <summary>
    /// Null or blank tags and duplicates are ignored. Only a newly added tag triggers apply and
    /// save, and loading passes apply = false so that restoring tags causes no save.
    /// </summary>
    public void AddSpecialTag(string s, bool apply = true) {
        if (string.IsNullOrWhiteSpace(s)) return;
        if (!specialTags.Contains(s)) {
            specialTags.Add(s);
            if (apply) ApplySettings(saveSettings: true);
        }
    }

    #endregion

    #region Settings Variables

    private FMOD.Studio.Bus Music;
    private FMOD.Studio.Bus SFX;
    private FMOD.Studio.Bus Master;

    private const string SETTINGS_FILENAME = "settings";
    private const string PERSISTENTS_FILENAME = "persistent";

    /// <summary>
    /// Set only at the end of LoadSettings_. Update does nothing until then, and debugEnabled logs
    /// an error if it is read earlier.
    /// </summary>
    public bool SettingsLoaded { get; private set; }
    
    private bool _debugEnabled;

    public bool debugEnabled {
        get {
            // It logs the error but still returns the field, which holds false until loading sets
            // it.
            if (!SettingsLoaded) Debug.LogError("Settings referenced while not loaded yet");
            return _debugEnabled;
        }
        private set { _debugEnabled = value; }
    }

    private float _sfxVolume;

    public float sfxVolume {
        get { return _sfxVolume; }
        set {
            _sfxVolume = value;
            ApplySettings(saveSettings: true);
        }
    }

    private float _musicVolume;

    public float musicVolume {
        get { return _musicVolume; }
        set {
            _musicVolume = value;
            ApplySettings(saveSettings: true);
        }
    }

    private float _textSpeed;

    public float textSpeed {
        get { return _textSpeed; }
        set {
            _textSpeed = value;
            ApplySettings(saveSettings: true);
        }
    }

    private float _paragraphSpeed;

    public float paragraphSpeed {
        get { return _paragraphSpeed; }
        set {
            _paragraphSpeed = value;
            ApplySettings(saveSettings: true);
        }
    }

    private bool _muteSound;

    public bool muteSound {
        get { return _muteSound; }
        set {
            _muteSound = value;
            ApplySettings(saveSettings: true);
        }
    }

    bool inTransition = false;

    private bool _windowed;

    public bool windowed {
        get { return _windowed; }
        set {
            _windowed = value;
            ApplySettings(saveSettings: true);
        }
    }

    private bool _contrast;

    public bool contrast {
        get { return _contrast; }
        set {
            _contrast = value;
            ApplySettings(saveSettings: true);
        }
    }

    private int[][] _resolutions;

    public int[][] resolutions {
        get { return _resolutions; }
        set {
            _resolutions = value;
            ApplySettings(saveSettings: true);
        }
    }

    private int _resolution;

    public int resolution {
        get { return _resolution; }
        set {
            _resolution = value;
            // The index wraps around. With 5 entries, setting -1 gives 4 and setting 5 gives 0, so
            // stepping past either end cycles through the list.
            if (_resolution < 0) _resolution = _resolutions.Length - 1;
            if (_resolution >= _resolutions.Length) _resolution = 0;
            ApplySettings(saveSettings: true);
        }
    }

    private int _windowWidth;

    public int windowWidth {
        get { return _windowWidth; }
        set {
            _windowWidth = value;

            ApplySettings(saveSettings: true);
        }
    }

    public int windowHeight {
        // The height is derived from the width at 16:9. For example, a width of 1440 gives 1440 *
        // 1080 / 1920 = 810.
        get { return _windowWidth * 1080 / 1920; }
    }

    private bool _showEmotionalStatesChanges;

    public bool showEmotionalStatesChanges {
        get { return _showEmotionalStatesChanges; }
        set {
            _showEmotionalStatesChanges = value;
            ApplySettings(saveSettings: true);
        }
    }

    private bool _showCosts;

    public bool showCosts {
        get { return _showCosts; }
        set {
            _showCosts = value;
            ApplySettings(saveSettings: true);
        }
    }

    private ConsentStatus _consentGiven_Analytics;
    public ConsentStatus consentGiven_Analytics {
        get { return _consentGiven_Analytics; }
        set {
            _consentGiven_Analytics = value;
            ApplySettings(saveSettings: true);
            // Analytics is reactivated after each consent change, so the new status takes effect
            // immediately.
            Analytics.Activate();
        }
    }

    #endregion


    /// <summary>
    /// Raised only by ApplySettings calls that force the resolution.
    /// </summary>
    public event Action SettingsChangeDetected;

    /// <summary>
    /// Writes backing fields directly, so no apply or save runs. The bus lookups are wrapped so a
    /// failed lookup only logs and the remaining defaults are still set.
    /// </summary>
    public void SetDefaults() {
        try {
            Music = FMODUnity.RuntimeManager.GetBus("bus:/Master/Music");
            SFX = FMODUnity.RuntimeManager.GetBus("bus:/Master/SFX");
            Master = FMODUnity.RuntimeManager.GetBus("bus:/Master");
        }
        catch (Exception e) {
            Debug.LogError(e.Message);
        }
        _sfxVolume = 1.0f;
        _musicVolume = 1.0f;

        _textSpeed = 0.5f;
        _paragraphSpeed = 0.5f;

        _muteSound = false;
        _windowed = false;
        _contrast = false;

        SetDefaultResolution();

        _showEmotionalStatesChanges = true;
        _showCosts = true;
        _consentGiven_Analytics = ConsentStatus.Granted;
    }

    /// <summary>
    /// Builds the resolution list from Screen.resolutions. Each entry is {width, height,
    /// refreshRate}, at least 1024x768 in size. A size is compared only with the last kept entry,
    /// so adjacent repeats, such as one size at several refresh rates, are dropped.
    /// </summary>
    private void SetDefaultResolution() {

        Debug.LogFormat("Set default resolution {0}x{1}", WanderlustPlatform.screenWidth, WanderlustPlatform.screenHeight);

        _resolution = -1;
        if (Screen.resolutions.Length != 0) {
            bool foundDefault = false;
            _resolutions = new int[Screen.resolutions.Length][];
            _resolution = 0;
            int resolutionCount = 0;

            for (int i = 0; i < Screen.resolutions.Length; i++) {
                // skip duplicates
                if (resolutionCount > 0 &&
                    (Screen.resolutions[i].width == _resolutions[resolutionCount - 1][0] && Screen.resolutions[i].height == _resolutions[resolutionCount - 1][1])) continue;
                // skip lower resolutions
                if (Screen.resolutions[i].width < 1024 || Screen.resolutions[i].height < 768) continue;
                _resolutions[resolutionCount] = new int[] { Screen.resolutions[i].width, Screen.resolutions[i].height, Screen.resolutions[i].refreshRate};
                // The desktop size captured in Start becomes the default index when it is in the
                // filtered list.
                if (Screen.resolutions[i].width == defaultWidth && Screen.resolutions[i].height == defaultHeight) {
                    foundDefault = true;
                    _resolution = resolutionCount;
                }
                resolutionCount++;
            }

            Array.Resize(ref _resolutions, resolutionCount);

            // If the desktop size is not listed, the last kept entry is chosen. If nothing passed
            // the filter, resolutionCount is 0, this yields -1, and the fallback below runs.
            if (!foundDefault) _resolution = resolutionCount - 1;
        }

        // The fallback has a single two-element entry {screenWidth, screenHeight} with no refresh
        // rate.
        if (_resolution < 0) {
            _resolutions = new int[1][];
            _resolutions[0] = new int[] { WanderlustPlatform.screenWidth, WanderlustPlatform.screenHeight };
            _resolution = 0;
        }

        // The window is three quarters of the desktop width. For example, 1920 gives 1440 wide and
        // 810 high.
        _windowWidth = defaultWidth * 3 / 4;
    }

    private int defaultWidth;
    private int defaultHeight;

    void Start() {
        // These must be captured before SetDefaults, because SetDefaultResolution compares against
        // them.
        defaultWidth = Screen.currentResolution.width;
        defaultHeight = Screen.currentResolution.height;

        SetDefaults();
        // The real fullscreen state overrides the windowed default.
        _windowed = !Screen.fullScreen;

        // This applies without saving, so the defaults do not overwrite the stored settings before
        // they have been loaded.
        ApplySettings(false, false);
        LoadSettings(delegate {
            // After loading, the settings are applied with the resolution forced and then saved.
            // Unity logging is then switched on or off according to allowDebug.
            ApplySettings(enforceSetResolution: true);

            Debug.Log("[intro] settings loaded!");
            Debug.LogFormat("[intro] Further debug logs will be {0}!", WanderlustDebugParadise.allowDebug ? "ENABLED" : "DISABLED");
            Debug.unityLogger.logEnabled = WanderlustDebugParadise.allowDebug;
        });

    }

    private bool wasFocused = false;
    private int prevWidth;
    private int prevHeight;
    /// <summary>
    /// Computed by ApplySettings and compared by Update to tell when a mode switch has finished.
    /// </summary>
    private FullScreenMode targetFullScreenMode;

    /// <summary>
    /// Mute sets the master bus to 0, otherwise to 1; music and SFX get their own volumes. A stored
    /// index at or beyond the list length, for example one saved on a display with more modes,
    /// rebuilds the list and resets the index. Each DeviceScaler refresh and a save follow every
    /// call.
    /// </summary>
    public void ApplySettings(bool enforceSetResolution = false, bool saveSettings = true) {
        if (enforceSetResolution)
            SettingsChangeDetected?.Invoke();
        Master.setVolume(muteSound ? 0 : 1);
        Music.setVolume(musicVolume);
        SFX.setVolume(sfxVolume);
        if (resolution >= resolutions.Length) {
            SetDefaultResolution();
        }
        
        // A window maps to Windowed mode. On a macOS player, fullscreen is borderless
        // FullScreenWindow; elsewhere it is ExclusiveFullScreen.
        targetFullScreenMode = windowed
                ? FullScreenMode.Windowed
                : Application.platform == RuntimePlatform.OSXPlayer
                    ? FullScreenMode.FullScreenWindow
                    : FullScreenMode.ExclusiveFullScreen;

        // Marks a pending mode switch, which Update clears once Screen.fullScreenMode reaches the
        // target.
        if (targetFullScreenMode != Screen.fullScreenMode) inTransition = true;
        
        if (WanderlustPlatform.supportsResolutionChange) {
            if (targetFullScreenMode != FullScreenMode.Windowed) {
                int width = resolutions[resolution][0];
                int height = resolutions[resolution][1];
                // Fullscreen resolution is set only when leaving a window, when the size differs
                // from the current screen, or when forced, so a repeated apply at the same size
                // skips the call.
                if (Screen.fullScreenMode == FullScreenMode.Windowed || width != WanderlustPlatform.screenWidth || height != WanderlustPlatform.screenHeight || enforceSetResolution) {
                    Debug.LogFormat("[settings] ApplySettings: to fullscreen {0}x{1}x{2}", width, height, targetFullScreenMode);
                    Screen.SetResolution(width, height, targetFullScreenMode);
                }
            }
            else {
                // The windowed size comes from windowWidth and its 16:9 height, not from the
                // resolution list.
                int width = windowWidth;
                int height = windowHeight;
                Debug.Log("[settings] ApplySettings: to window w=" + width);
                Screen.SetResolution(width, height, FullScreenMode.Windowed);
                MacWindowController.SetupWindow();
                prevWidth = width;
                prevHeight = height;
            }

        }
        
        // DeviceScaler is refreshed now, and the coroutine refreshes it again on each of the next
        // two frames.
        Main.Instance.GetComponent<DeviceScaler>().Refresh();
        
        StartCoroutine(ApplySettings_());

        if (saveSettings) {
            SaveSettings();
        }
    }

    IEnumerator ApplySettings_() {
        var deviceScaler = Main.Instance.GetComponent<DeviceScaler>();
        yield return null;
        deviceScaler.Refresh();
        yield return null;
        deviceScaler.Refresh();
    }

    void LoadSettings(Action callback) {
        StartCoroutine(LoadSettings_(callback));
    }


    IEnumerator LoadSettings_(Action callback) {
        Debug.Log("[settings] waiting for auth");
        // Loading waits until Main.IsAuthenticating is false.
        while (Main.IsAuthenticating) {
            yield return null;
        }
        Debug.Log("[settings] authenticated, loading");

        string key = "settings/";
        string pkey = "persistent/";

        Debug.Log("[settings] loading local settings");
        // The settings file is loaded before the persistent one. The persistent callback reads the
        // tags from persistent/specialTags and falls back to the settings/ key when it is absent.
        yield return StartCoroutine(PlayerSaveManager.LoadAsync(SETTINGS_FILENAME));
        
        Debug.Log("[settings] loading persistent settings");
        yield return StartCoroutine(PlayerSaveManager.LoadAsync(PERSISTENTS_FILENAME, true, () => {
            
            var persistentTagsStr = PlayerSaveManager.HasKey(pkey + "specialTags")
                ? PlayerSaveManager.GetString(pkey + "specialTags")
                : PlayerSaveManager.GetString(key + "specialTags");

            Debug.Log("New tag values: " + persistentTagsStr);
            // An empty stored string splits into one empty entry, which AddSpecialTag drops as
            // blank.
            var tags = persistentTagsStr.Split('|').ToList();

            foreach(var tag in tags) {
                AddSpecialTag(tag, false);
            }

        }));

        Debug.Log("[settings] loaded");

        // Each read passes the current default as the fallback, so missing keys keep their
        // defaults. Writing the fields directly avoids a save for each value.
        _sfxVolume = PlayerSaveManager.GetFloat(key + "_sfxVolume", _sfxVolume);
        _musicVolume = PlayerSaveManager.GetFloat(key + "_musicVolume", _musicVolume);

        _textSpeed = PlayerSaveManager.GetFloat(key + "_textSpeed", _textSpeed);
        _paragraphSpeed = PlayerSaveManager.GetFloat(key + "_paragraphSpeed", _paragraphSpeed);

        _windowed = PlayerSaveManager.GetInt(key + "_windowed", _windowed ? 1 : 0) == 1;

        _muteSound = PlayerSaveManager.GetInt(key + "_muteSound", _muteSound ? 1 : 0) == 1;
        _contrast = PlayerSaveManager.GetInt(key + "_contrast", _contrast ? 1 : 0) == 1;

        // The index is not range-checked here. ApplySettings rebuilds the list when the index is
        // at or beyond its length.
        _resolution = PlayerSaveManager.GetInt(key + "_resolution", _resolution);

        _showEmotionalStatesChanges = PlayerSaveManager.GetInt(key + "_showEmotionalStatesChanges", _showEmotionalStatesChanges ? 1 : 0) == 1;
        _showCosts = PlayerSaveManager.GetInt(key + "_showCosts", _showCosts ? 1 : 0) == 1;

        // Debug mode is on only when the key exists and holds 1. In every other case the key is
        // deleted.
        _debugEnabled = PlayerSaveManager.HasKey(key + "WANDERLUST-CHEATS-ENABLED") ? PlayerSaveManager.GetInt(key + "WANDERLUST-CHEATS-ENABLED", _debugEnabled ? 1 : 0) == 1 : false;

        if(_debugEnabled) {
            Debug.Log("Debug mode enabled: key WANDERLUST-CHEATS-ENABLED present.");
        } else {
            PlayerSaveManager.DeleteKey(key + "WANDERLUST-CHEATS-ENABLED");
        }

        Debug.Log("[settings] Special tags: " + string.Join(", ", specialTags));

        _consentGiven_Analytics = (ConsentStatus)PlayerSaveManager.GetInt(key + "_consentGiven_Analytics", (int)_consentGiven_Analytics);
        Analytics.Activate();

        // Set before the callback, so the callback's save can read debugEnabled without logging
        // the not-loaded error.
        SettingsLoaded = true;
        callback();
    }

    void OnApplicationFocus(bool focus) {
        // Update reconciles the window mode only while the application has focus.
        wasFocused = focus;
    }

    /// <summary>
    /// Writes every value under the settings/ prefix and the tags under persistent/. The settings
    /// file is always saved, but the persistent file only when at least one tag exists.
    /// </summary>
    void SaveSettings() {
        string key = "settings/";
        string pkey = "persistent/";

        PlayerSaveManager.SetFloat(key + "_sfxVolume", _sfxVolume);
        PlayerSaveManager.SetFloat(key + "_musicVolume", _musicVolume);

        PlayerSaveManager.SetFloat(key + "_textSpeed", _textSpeed);
        PlayerSaveManager.SetFloat(key + "_paragraphSpeed", _paragraphSpeed);

        PlayerSaveManager.SetInt(key + "_windowed", _windowed ? 1 : 0);

        PlayerSaveManager.SetInt(key + "_muteSound", _muteSound ? 1 : 0);
        PlayerSaveManager.SetInt(key + "_contrast", _contrast ? 1 : 0);

        PlayerSaveManager.SetInt(key + "_resolution", _resolution);

        PlayerSaveManager.SetInt(key + "_showEmotionalStatesChanges", _showEmotionalStatesChanges ? 1 : 0);
        PlayerSaveManager.SetInt(key + "_showCosts", _showCosts ? 1 : 0);

        PlayerSaveManager.SetInt(key + "_consentGiven_Analytics", (int)_consentGiven_Analytics);

        if (debugEnabled) {
            PlayerSaveManager.SetInt(key + "WANDERLUST-CHEATS-ENABLED", 1);
        } else {
            PlayerSaveManager.DeleteKey(key + "WANDERLUST-CHEATS-ENABLED");
        }

        PlayerSaveManager.SetString(pkey + "specialTags", string.Join("|", specialTags.ToArray()));

        PlayerSaveManager.Save(SETTINGS_FILENAME);

        if (specialTags.Count > 0) {
            PlayerSaveManager.Save(PERSISTENTS_FILENAME, true);
        }

        // Also writes Unity's Screenmanager player preferences, so the same size and mode are used
        // at the next launch. The mode logic matches ApplySettings.
        PlayerPrefs.SetInt("Screenmanager Resolution Width", _windowed ? windowWidth : resolutions[_resolution][0]);
        PlayerPrefs.SetInt("Screenmanager Resolution Height", _windowed ? windowHeight : resolutions[_resolution][1]);
        PlayerPrefs.SetInt("Screenmanager Fullscreen mode", _windowed 
            ? (int)FullScreenMode.Windowed 
            : Application.platform == RuntimePlatform.OSXPlayer
                ? (int)FullScreenMode.FullScreenWindow
                : (int)FullScreenMode.ExclusiveFullScreen);

        
    }

    void Update() {
        if (!SettingsLoaded) return;
        
        // The switch has finished. When windowed, the window size is set again after the mode
        // change.
        if (targetFullScreenMode == Screen.fullScreenMode && inTransition) {
            inTransition = false;
            
            if (_windowed) {
                Debug.Log("[settings] Enforcing - Update: to window w=" + windowWidth);
                Screen.SetResolution(windowWidth, windowHeight, FullScreenMode.Windowed);
                MacWindowController.SetupWindow();
            }
        }
        
        // Reconciliation runs only when focused and with no switch pending.
        if (!wasFocused || inTransition) return;

        // if I just focused this window, check if I should've been in a different mode
        if (Screen.fullScreenMode != FullScreenMode.Windowed && windowed) {
            Debug.Log("[settings] FS Switch - Update: to fullscreen from " + Screen.fullScreenMode);
            _windowed = false;
            ApplySettings(enforceSetResolution: true);
        }
        else if (Screen.fullScreenMode == FullScreenMode.Windowed && !windowed) {
            Debug.Log("[settings] FS Switch - Update: to window from " + Screen.fullScreenMode);
            _windowed = true;
            ApplySettings(enforceSetResolution: true);
        }
    }

}

/*
 * Answers platform questions for the rest of the game from two fixed values, currentPlatform (Mac)
 * and storePlatform (GOG), from which every flag and library choice below is derived. The boolean
 * properties group platforms into classes such as desktop, touch or button-driven control.
 * cloudSaveLib and achievementsLib pick a SupportLib by checking the device first and the store
 * second. InitializePlatform is the one step with side effects: it selects a Unity quality level
 * by name and, on Android, then runs the Android setup.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Count follows the real libraries, so its integer value equals the number of members declared
/// before it.
/// </summary>
public enum SupportLib {
    None,
    EasyMobile,
    Steamworks,
    GameKit,
    Galaxy,
    Firebase,
    Count
}

public static class WanderlustPlatform {
    /// <summary>
    /// Whether the game is oriented vertically or not
    /// </summary>
    public static bool vertical => false;

    /// <summary>
    /// Whether the device is of the desktop class (PC, Mac, Linux)
    /// </summary>
    public static bool desktop => currentPlatform == Platform.Win
                                  || currentPlatform == Platform.Mac
                                  || currentPlatform == Platform.UWP
                                  || currentPlatform == Platform.Linux;

    /// <summary>
    /// Whether the device is of the tablet class (iOS, Android, but not vertical)
    /// </summary>
    public static bool tablet => (currentPlatform == Platform.iOS || currentPlatform == Platform.Android) && !vertical;

    /// <summary>
    /// Covers the same two platforms as tablet while vertical stays false.
    /// </summary>
    public static bool touch => currentPlatform == Platform.Android || currentPlatform == Platform.iOS;

    /// <summary>
    /// Whether the control scheme is based on button clicking (tvOS and Switch)
    /// </summary>
    public static bool keyboardControl => currentPlatform == Platform.tvOS || currentPlatform == Platform.Switch;

    public static bool useOnDemandResources => currentPlatform == Platform.iOS;

    public static bool supportsResolutionChange => currentPlatform == Platform.Mac
                                                   || currentPlatform == Platform.UWP
                                                   || currentPlatform == Platform.Win 
                                                   || currentPlatform == Platform.Linux;
    
    /// <summary>
    /// Whether the current platform and setup supports cloud save
    /// </summary>
    public static bool supportCloudSave => cloudSaveLib != SupportLib.None;

    /// <summary>
    /// Checks the device before the store; with the fixed Mac platform and GOG store neither test
    /// matches, so this returns None and supportCloudSave is false.
    /// </summary>
    public static SupportLib cloudSaveLib {
        get {
            if (currentPlatform == Platform.iOS) return SupportLib.GameKit;
            if (storePlatform == StorePlatform.MacAppStore) return SupportLib.GameKit;

            return SupportLib.None;
        }
    }

    /// <summary>
    /// Set quality based on name
    /// </summary>
    /// <param name="name">Name from project settings</param>
    private static void SetQualityLevel(string name) {
        Debug.Log("Setting quality: " + name);
        // Looks the name up in the quality names from project settings and applies it, with the
        // second argument letting expensive changes take effect at once.
        QualitySettings.SetQualityLevel(System.Array.IndexOf(QualitySettings.names, name), true);
    }

    internal static void InitializePlatform() {
        // Platforms without a case here leave the quality level unchanged, and the Android setup
        // below runs only after quality has been set.
        switch (currentPlatform) {
            case Platform.iOS:
            case Platform.Android:
                // systemMemorySize is in megabytes, so a 1536 MB device gets Mobile Low and a 2048
                // MB device gets Mobile.
                if (SystemInfo.systemMemorySize < 2048) {
                    SetQualityLevel("Mobile Low");
                } else {
                    SetQualityLevel("Mobile");
                }
                break;
            case Platform.tvOS:
                SetQualityLevel("TV");
                break;
            case Platform.Win:
            case Platform.Mac:
            case Platform.PS4:
            case Platform.UWP:
            case Platform.Linux:
                SetQualityLevel("Desktop");
                break;
            case Platform.Switch:
                SetQualityLevel("Switch");
                break;
        }

        if (currentPlatform == Platform.Android) {
            InitializeAndroid();
        }
    }

    internal static void InitializeAndroid() {
        // Lets the screen dim after 30 seconds without input instead of staying on.
        Screen.sleepTimeout = 30;

        using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.pribenex.wanderlusthelper.WanderlustHelper")) {
            // Calls a static Java method on the helper class and only logs its boolean result; the
            // using block disposes the Java class reference.
            bool result = cls_UnityPlayer.CallStatic<bool>("SetStrictModePolicy");
            Debug.Log("SetStrictModePolicy result: " + result);
        }
    }

    /// <summary>
    /// Achievements library to use
    /// Always returns None if the Achievements are off in InitializerData
    /// </summary>
    public static SupportLib achievementsLib {
        get {
            // The product switch overrides every platform rule below.
            if (!InitializerData.Instance.product.enableAchievements) return SupportLib.None;

            // The first match wins, so device checks come before store checks; with the current
            // Mac platform and GOG store, this falls through to Galaxy.
            if (currentPlatform == Platform.Android)
                return SupportLib.EasyMobile;
            if (currentPlatform == Platform.iOS) return SupportLib.GameKit;
            if (storePlatform == StorePlatform.MacAppStore)
                return SupportLib.GameKit;
            if (storePlatform == StorePlatform.Steam) return SupportLib.Steamworks;
            if (storePlatform == StorePlatform.GOG) return SupportLib.Galaxy;

            return SupportLib.None;
        }
    }

    public static bool supportsAnalytics => currentPlatform == Platform.Win
                                            || currentPlatform == Platform.Mac
                                            || currentPlatform == Platform.UWP
                                            || currentPlatform == Platform.iOS
                                            || currentPlatform == Platform.Android
                                            || currentPlatform == Platform.Linux;

    /// <summary>
    /// True when either the achievements choice or the cloud save choice equals lib; with the
    /// current values, Galaxy is used only if achievements are enabled.
    /// </summary>
    public static bool UsesLib(SupportLib lib) => achievementsLib == lib || cloudSaveLib == lib;

    /// <summary>
    /// These fixed store and device values feed every property above, so changing either reroutes
    /// all platform flags and library choices.
    /// </summary>
    public static StorePlatform storePlatform => StorePlatform.GOG;

    public static Platform currentPlatform => Platform.Mac;

    public static int screenWidth => Screen.width;
    public static int screenHeight => Screen.height;

    /// <summary>
    /// Since vertical is false, this is true only on Switch.
    /// </summary>
    public static bool needsShortText                                                                                                                         => vertical || currentPlatform == Platform.Switch;

    public static bool logToFile => currentPlatform == Platform.iOS || currentPlatform == Platform.Android;
}

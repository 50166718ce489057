using UnityEngine;

// Sets up the game window once Settings has switched to windowed mode: it takes the size Settings keeps for the window.
public static class MacWindowController {
    public static void SetupWindow() {
        var settings = Settings.Instance;
        if (settings.windowed && (Screen.width != settings.windowWidth || Screen.height != settings.windowHeight))
            Screen.SetResolution(settings.windowWidth, settings.windowHeight, FullScreenMode.Windowed);
    }
}

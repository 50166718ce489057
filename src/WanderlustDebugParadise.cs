/*
 * Debug overlay active only in debug builds, in the editor, or when settings enable debug. It
 * shows a row of switcher tiles, each opening one debug panel component inside a shared viewer. It
 * also adds keyboard shortcuts for panels, time scale, save export and a jump-to-part menu. Start
 * hides the object at once, and a coroutine run on Main waits for settings to load before enabling
 * and building it. Tile transforms, names and panel types live in three parallel lists indexed by
 * tile number, and enabledTile tracks the open tile. Opening a tile adds its panel component to
 * the viewer, and closing it destroys that component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WanderlustDebugParadise : MonoSingleton<WanderlustDebugParadise>
{
    public static bool allowDebug
    {
        get
        {
            return Debug.isDebugBuild || 
                   Application.isEditor || 
                   MonoSingleton<Settings>.Instance.debugEnabled;
        }
    }

    public Text Prefab_VarElement;
    public Button Prefab_ButtonElement;
    public GameObject Prefab_switcherTile;

    [HideInInspector]
    public InputField inputField;

    /// <summary>
    /// A value of -1 means no panel is open; lastEnabledTile remembers the last opened tile for the
    /// Tab shortcut and starts at 0.
    /// </summary>
    int enabledTile = -1;
    Transform switcher;
    Transform universalViewer;
    /// <summary>
    /// The three lists are appended together in AddSwitcherTile, so a valid index is valid for all
    /// of them.
    /// </summary>
    List<Transform> switcherTiles = new List<Transform>();
    List<string> switcherTileNames = new List<string>();
    List<Type> switcherComponents = new List<Type>();
    int lastEnabledTile;

    void Start()
    {
        Debug.Log("Disabling debug panels");
        gameObject.SetActive(false);
        // Resets game speed to normal, the value the number-key shortcuts in Update change.
        Time.timeScale = 1.0f;

        // Started on Main because this object was just deactivated, and a coroutine cannot be
        // started on an inactive object.
        Main.Instance.StartCoroutine(Start_());
    }

    IEnumerator Start_()
    {
        while (!MonoSingleton<Settings>.Instance.SettingsLoaded)
            yield return null;

        if (!allowDebug)
            yield break;

        Debug.Log("Enabling debug panels");
        gameObject.SetActive(true);

        switcher = transform.Find("Switcher");
        PopulateSwitcher();

        // The Close tile is not added to the lists, so it has no index; it calls TogglePanel(-1),
        // which closes any open panel through DisableTile and is then ignored by EnableTile.
        var closer = Instantiate<GameObject>(Prefab_switcherTile);
        closer.transform.SetParent(switcher, false);
        var button = closer.GetComponent<Button>();
        closer.GetComponentInChildren<Text>().text = "Close";
        button.onClick.AddListener(() => TogglePanel(-1));
        switcher.gameObject.SetActive(false);

        universalViewer = transform.Find("Universal Viewer");
        universalViewer.gameObject.SetActive(false);

        inputField = universalViewer.GetComponentInChildren<InputField>(true);
    }

    void AddSwitcherTile(string name, Type component)
    {
        var tileGo = Instantiate<GameObject>(Prefab_switcherTile);
        tileGo.transform.SetParent(switcher, false);
        var button = tileGo.GetComponent<Button>();
        tileGo.GetComponentInChildren<Text>().text = name;
        // Read before the lists grow, so it equals the tile's position in them; the local is
        // captured so each button's lambda keeps its own index.
        var tileIndex = switcherTileNames.Count;
        button.onClick.AddListener(() => TogglePanel(tileIndex));

        switcherTileNames.Add(name);
        switcherTiles.Add(tileGo.transform);
        switcherComponents.Add(component);
    }

    void DisableTile(int tile)
    {
        if (tile < 0 || tile >= switcherTiles.Count)
            return;
        // Restores the plain name, removing the brackets that EnableTile adds.
        switcherTiles[tile].GetComponentInChildren<Text>().text = switcherTileNames[tile];
        universalViewer.gameObject.SetActive(false);
        if (enabledTile == tile)
            enabledTile = -1;

        // Destroys the viewer's DebugPanel component, even if it is inactive, so the next tile can
        // add a fresh one.
        Destroy(universalViewer.GetComponentInChildren<DebugPanel>(true));
        // The switcher is also hidden, so the tile row is visible only while a panel is open.
        switcher.gameObject.SetActive(false);

        if (WanderlustPlatform.keyboardControl)
            KeyboardNavigationManager.SelectAnything();
    }

    internal void TogglePanel(int tile)
    {
        // Indexes past the last tile are ignored, while negative ones fall through and only close
        // the open panel.
        if (tile >= switcherTiles.Count)
            return;
        // Toggling the open tile closes it; any other index closes the current panel and opens the
        // new one.
        if (enabledTile == tile)
            DisableTile(tile);
        else
        {
            DisableTile(enabledTile);
            EnableTile(tile);
        }
    }

    void EnableTile(int tile)
    {
        if (tile < 0 || tile >= switcherTiles.Count)
            return;
        if (enabledTile == tile)
            return;
        // Tab calls EnableTile directly, so the open panel is closed here as well.
        if (enabledTile >= 0)
            DisableTile(enabledTile);
        switcherTiles[tile].GetComponentInChildren<Text>(true).text = "[" + switcherTileNames[tile] + "]";
        universalViewer.gameObject.SetActive(true);
        // Adds the tile's panel type as a new component, which DisableTile later removes.
        universalViewer.gameObject.AddComponent(switcherComponents[tile]);
        enabledTile = tile;
        switcher.gameObject.SetActive(true);
        lastEnabledTile = tile;
        universalViewer.Find("Name").GetComponent<Text>().text = switcherTileNames[tile];
        if (WanderlustPlatform.keyboardControl)
            EventSystem.current.SetSelectedGameObject(switcherTiles[tile].gameObject);
    }

    void PopulateSwitcher()
    {
        AddSwitcherTile("Player", typeof(PlayerViewerDebugPanel));
        AddSwitcherTile("Ink variables", typeof(InkViewerDebugPanel));
        AddSwitcherTile("Visit counts", typeof(VisitCountDebugPanel));
        AddSwitcherTile("Diverts", typeof(InkKnotsDebugPanel));
        AddSwitcherTile("Audio", typeof(AudioDebugPanel));
        AddSwitcherTile("Actions", typeof(DebugActionsPanel));
        AddSwitcherTile("Log", typeof(LogPanel));
    }

    public void PressChevron()
    {
        Main.Instance.gameState.chevronButtonClicked = true;
    }

    void Update()
    {
        if (!allowDebug)
            return;

        // Shortcuts are ignored while the viewer's input field has focus, so typing into it does
        // not trigger them.
        if (inputField.isFocused)
            return;

        if (WanderlustInput.DebugButtonPressed)
        {
            // The debug button and Z both toggle tile 0, Player; X through M map to tiles 1 to 6
            // in PopulateSwitcher order.
            TogglePanel(0);
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
            ShowJumpToPartMenu();
        }

        if (Input.GetKeyDown(KeyCode.Z))
        {
            TogglePanel(0);
        }

        if (Input.GetKeyDown(KeyCode.X))
        {
            TogglePanel(1);
        }

        if (Input.GetKeyDown(KeyCode.C))
        {
            TogglePanel(2);
        }

        if (Input.GetKeyDown(KeyCode.V))
        {
            TogglePanel(3);
        }

        if (Input.GetKeyDown(KeyCode.B))
        {
            TogglePanel(4);
        }

        if (Input.GetKeyDown(KeyCode.N))
        {
            TogglePanel(5);
        }

        if (Input.GetKeyDown(KeyCode.M))
        {
            TogglePanel(6);
        }

        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // Reopens the last panel, or tile 0 if none was opened yet, and focuses its input
            // field for typing.
            EnableTile(lastEnabledTile);
            EventSystem.current.SetSelectedGameObject(inputField.gameObject);
            inputField.ActivateInputField();
        }

        // Number keys set the time scale unless debug choices are visible: 1 to 5 give 1, 2, 4, 8
        // and 16, while 6 to 0 give 0.5, 0.25, 0.125, 0.01 and 0.0001.
        if (!Main.Instance.gameState.debugChoicesVisible)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                Time.timeScale = 1;
            }

            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                Time.timeScale = 2;
            }

            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                Time.timeScale = 4;
            }

            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                Time.timeScale = 8;
            }

            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                Time.timeScale = 16;
            }

            if (Input.GetKeyDown(KeyCode.Alpha6))
            {
                Time.timeScale = 0.5f;
            }

            if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                Time.timeScale = 0.25f;
            }

            if (Input.GetKeyDown(KeyCode.Alpha8))
            {
                Time.timeScale = 0.125f;
            }

            if (Input.GetKeyDown(KeyCode.Alpha9))
            {
                Time.timeScale = 0.01f;
            }

            if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                Time.timeScale = 0.0001f;
            }
        }
        if (Input.GetKeyDown(KeyCode.S))
        {
            ExportSave();
        }
    }

    public void ExportSave()
    {
        if (!allowDebug)
            return;

        // The file name carries the local time down to the second, so repeated exports get
        // distinct names.
        PlayerSaveManager.Export(MonoSingleton<InitializerData>.Instance.product.defaultSaveName,
            string.Format("Wanderlust_{0}.json", DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss")), false);
    }

    public void ChangeTimeScale(float scale)
    {
        if (!allowDebug)
            return;

        Time.timeScale = scale;
    }

    public void ShowJumpToPartMenu()
    {
        if (!allowDebug)
            return;

        StartCoroutine(DebugMenu_());
    }

    IEnumerator DebugMenu_()
    {
        // Waits until no Ink evaluation is running, so the story is not advanced in the middle of
        // one.
        while (Main.Instance.gameState.inkRunningCounter.Count > 0)
        {
            Debug.Log("DebugMenu waiting");
            yield return null;
        }


        PathMovement attachedPm;
        // Loops because the game state may carry several PathMovement components; DestroyImmediate
        // removes each one before the next GetComponent call.
        while ((attachedPm = Main.Instance.gameState.GetComponent<PathMovement>()))
        {
            attachedPm.StopAllCoroutines();
            DestroyImmediate(attachedPm);
        }

        // Returns displayed story choices to the pool and drops the @story view entry, so the
        // advance below starts without stale choices.
        if (Main.Instance.gameState.storyChoiceGroupContainer != null)
        {
            ObjectPool.Despawn(Main.Instance.gameState.storyChoiceGroupContainer.transform);
            Main.Instance.gameState.storyChoiceGroupContainer = null;
            Main.Instance.gameState.choiceContainerViews.Remove("@story");
        }
        
        Main.Instance.gameState.AdvanceStory("debug");
    }
}

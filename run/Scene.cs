// Builds the objects the game's Unity scenes hold: the main scene (Build) or the tile setup tool's
// scene (BuildTileSetup). Everything is built inactive, unset references are filled as prefabs
// hold them (Fill), then the roots wake in the order the code needs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using WPM;

/// <summary>
/// All build state is static and shared across calls: Begin clears roots, Fill.Shared and Covers.
/// Host reads Covers while it walks the screen, and Fill reads Shared while it fills fields. Build
/// and BuildTileSetup therefore each start with Begin, and a second build replaces what the first
/// one registered.
/// </summary>
public static class Scene
{
    /// The story layouts; each has its choice pools `<id>_<kind>Choice`.
    public static readonly string[] Layouts = { "story", "travel", "meta" };
    /// <summary>
    /// Crossed with Layouts in Pools, this gives 3 × 5 = 15 choice pools, from "story_DebugChoice"
    /// through "meta_SmallIconChoice".
    /// </summary>
    static readonly string[] ChoiceKinds = { "Debug", "Icon", "Small", "Standard", "SmallIcon" };

    // The colour names of the palettes (Resources/Palettes) that ApplyPalette components ask for.
    static readonly string[] PaletteColours = { "background", "text", "text dim", "header", "highlight", "choice", "choice text", "margin", "map dark", "map light", "route", "label" };

    /// Panels that cover the whole screen: fully visible, they hide what is drawn before them.
    public static readonly List<GameObject> Covers = new List<GameObject>();

    /// <summary>
    /// Every object Root makes, in creation order. The builds activate roots in this order, so the
    /// order of Root calls is the order in which the roots wake. It is null until Begin runs, so
    /// Root throws a NullReferenceException if it is called before Begin.
    /// </summary>
    static List<GameObject> roots;
    /// <summary>
    /// An inactive holder under the Prefabs object for prefab templates. Objects below it never
    /// wake, even after their root is activated. It is set only in Build, and every helper that
    /// parents to it (directly or as Header's default) is reached only from Build.
    /// </summary>
    static Transform store;

    /// Builds the main scene and wakes it; the first UnityHost.Step starts the game.
    public static void Build()
    {
        // The game's web requests go to this machine (a local server stands in) unless the setting names one.
        System.Environment.SetEnvironmentVariable("WEB_REQUEST_HOST", System.Environment.GetEnvironmentVariable("WEB_REQUEST_HOST") ?? "http://127.0.0.1:8080");
        // This must come before any Root call, which adds to the list that Begin creates.
        Begin();
        // InitializerData is the first root, so it is the first to wake when the roots are
        // activated in order.
        var initializer = Root("InitializerData").AddComponent<InitializerData>();
        initializer.product = Resources.Load<WanderlustProductDefinition>("product");
        // Once it is shared, any unset field of type InitializerData that Fill visits gets this
        // object instead of a new child.
        Share(initializer);

        var prefabs = Root("Prefabs").AddComponent<Prefabs>();
        // The store is made a child of Prefabs so that Fill.All on the Prefabs root also reaches
        // the templates, since it includes inactive children.
        store = UI("Prefab store", prefabs.transform).transform;
        // UI objects are active by default. Deactivating the store keeps its templates asleep
        // after the Prefabs root is activated.
        store.gameObject.SetActive(false);
        Share(prefabs);
        var pools = Root("Pools").AddComponent<Pools>();
        Share(pools);

        Share(Root("Settings").AddComponent<Settings>());
        // Share returns its argument, so the Palettes component can be kept and filled in here.
        var palettes = Share(Root("Palettes").AddComponent<Palettes>());
        // Registers each of the twelve colour names that ApplyPalette entries ask for.
        foreach (var colour in PaletteColours)
            palettes.paletteDefinition.Add(colour);
        Share(Root("Analytics").AddComponent<Analytics>());
        var assets = Root("WanderlustAssets").AddComponent<WanderlustAssets>();
        // If the product asset has no assets definition, a new empty WanderlustAssetsDefinition is
        // used so that def is never null.
        assets.def = initializer.product.assets != null ? initializer.product.assets : ScriptableObject.CreateInstance<WanderlustAssetsDefinition>();
        Share(assets);
        Share(Root("WanderlustLogger").AddComponent<WanderlustLogger>());
        // The event system is not shared. Host.Click builds its pointer events on
        // EventSystem.current.
        Root("EventSystem").AddComponent<EventSystem>();

        // The globe and its cameras are built before Main, so their roots wake first. The world
        // camera is passed on to Game for the map's camera operator.
        var globe = Globe(out var worldCamera, out var globeCamera);
        // The UI camera sees the canvases as Unity's "screen space - camera" mode places them:
        // one canvas unit a pixel, the screen filling its view.
        var uiCamera = Root("UI Camera").AddComponent<Camera>();
        uiCamera.gameObject.AddComponent<PostProcessingBehaviour>();
        uiCamera.orthographic = true;
        // Half the screen height in world units gives one unit per pixel. For example, a
        // 1080-pixel-high screen gives an orthographic size of 540.
        uiCamera.orthographicSize = Screen.height / 2f;
        // Placed at z = -100, the camera sees canvases that lie at z = 0 in front of it.
        uiCamera.transform.position = new Vector3(0, 0, -100);

        // EndView is shared and created as a root before Main's canvas. EndScreen fills it only
        // after MainObject has made main.endState.
        var endView = Share(Root("EndView").AddComponent<EndView>());
        var main = MainObject();
        // EndState gets its background, scroll content and restart button, all built under the
        // EndView object.
        EndScreen(main.endState, endView);
        var game = Game(uiCamera, worldCamera);
        // The HUD goes into the "travel" layout, so this must follow Game, which creates
        // game.layouts.
        Hud(Share(Root("Player").AddComponent<Player>()), game);
        // Given the game, StoryScene also adds the notebook under game.uiCanvas.
        StoryScene(game);
        PackChooser(Share(Root("StoryPackChooser").AddComponent<StoryPackChooser>()));
        Share(Root("KeyboardNavigationManager").AddComponent<KeyboardNavigationManager>());
        DebugPanels(Share(Root("WanderlustDebugParadise").AddComponent<WanderlustDebugParadise>()));

        // Templates are created under the store after all scene objects exist, because Pools looks
        // up the MapIndicatorsManager that Game shared.
        PrefabObjects(prefabs);
        Pools(pools);

        // New children for Prefabs' unset fields go under the inactive store, not onto the Prefabs
        // object itself, so they stay asleep like the other templates.
        Fill.Component(prefabs, store.gameObject);
        // Each root is filled, including inactive children. This covers the store's templates and
        // the HUD, which are filled while still inactive.
        foreach (var r in roots)
            Fill.All(r);
        // Unity's scene load wakes everything; the code needs InitializerData, Prefabs and the globe
        // before Main, and Main before the Game object.
        foreach (var r in roots)
            r.SetActive(true);
    }

    /// Builds the tile setup tool's scene: the downloader on the sample stories' .ink folder,
    /// writing tiles under persistentDataPath, with its environment and the globe.
    public static void BuildTileSetup()
    {
        Begin();
        Root("EventSystem").AddComponent<EventSystem>();
        var globe = Globe(out var worldCamera, out var globeCamera);
        // One Environment component serves as both settings objects of the downloader, assigned
        // below.
        var env = Root("Environment").AddComponent<TileSetup.Environment>();
        env.cameraOperator = worldCamera.GetComponent<WorldCameraOperator>();
        // Both viewports cover the whole screen: x and y from 0, width and height 1 in normalised
        // coordinates.
        env.standardViewport = env.metaViewport = new Rect(0, 0, 1, 1);
        env.travelTimeScale = 10;
        // A curve that eases from 0 at time 0 to 1 at time 1.
        env.movementCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        var tool = Root("TileDownloader").AddComponent<TileSetup.TileDownloader>();
        // Resolves to the build output's Resources/story folder, whatever the working directory
        // is.
        tool.inkDirectory = Path.Combine(AppContext.BaseDirectory, "Resources", "story");
        tool.destinationFolders = Path.Combine(Application.persistentDataPath, "tiles");
        tool.globe = globe;
        tool.globeCamera = globeCamera;
        tool.settings_horizontal = tool.settings_vertical = env;
        // Each scaler sits on its own child of the tool, made by the shared Scaler helper.
        tool.scaler_horizontal = Scaler(UI("Scaler horizontal", tool.transform));
        tool.scaler_vertical = Scaler(UI("Scaler vertical", tool.transform));
        // With no game, StoryScene builds only the route and the map label, so nothing here needs
        // the store.
        StoryScene(null);
        // After Begin, only the globe, the GlobeCamera and the WorldCameraOperator are shared.
        // Every other unset reference in this scene gets a found or new child.
        foreach (var r in roots)
            Fill.All(r);
        foreach (var r in roots)
            r.SetActive(true);
    }

    /// <summary>
    /// Gives the scaler one entry: the current platform paired with a freshly created, default
    /// DeviceScaleSettings.
    /// </summary>
    static DeviceScaler Scaler(GameObject go)
    {
        var scaler = go.AddComponent<DeviceScaler>();
        scaler.scaleSettings = new[] { new DeviceScaleSettingsPair { platform = WanderlustPlatform.currentPlatform, settings = ScriptableObject.CreateInstance<DeviceScaleSettings>() } };
        return scaler;
    }

    static void Begin()
    {
        // A new list, so roots from an earlier build are neither filled nor woken again.
        roots = new List<GameObject>();
        Fill.Shared.Clear();
        Covers.Clear();
    }

    // ---------------------------------------------------------------- Main

    static Main MainObject()
    {
        // One root holds the Canvas, Main, the DeviceScaler and a CanvasScaler. The three states,
        // the title menu and the panels are its children.
        var root = Root("UI Canvas");
        root.AddComponent<Canvas>();
        var main = root.AddComponent<Main>();
        var scaler = Scaler(root);
        // The scaler drives just this canvas's CanvasScaler.
        scaler.canvasScalers = new[] { root.AddComponent<CanvasScaler>() };
        Share(main);

        // Each state is shared, so any other component's unset field of that state's type gets
        // this same object.
        main.introState = Share(UI("Intro", root.transform).AddComponent<IntroState>());
        main.storyChooserState = Share(UI("Story chooser", root.transform).AddComponent<StoryChooserState>());
        main.endState = Share(UI("End", root.transform).AddComponent<EndState>());

        main.introState.logosGroup = UI("Logos", root.transform).AddComponent<CanvasGroup>();

        // The title menu and the debug actions' FPS counter, where those actions find them.
        var panel = UI("MAIN_PANEL", root.transform).transform;
        var intro = TitleMenu(panel);
        // The counter starts inactive, so Host neither shows nor reads it until something
        // activates it.
        Text("FPS", panel, "FPS").gameObject.SetActive(false);
        main.gameIntroView = intro;
        main.introState.intro = intro;
        // This is the CanvasGroup that TitleMenu put on the Game Intro object.
        main.introState.introGroup = intro.GetComponent<CanvasGroup>();

        main.loadingProgress = UI("Loading progress", root.transform).AddComponent<CanvasGroup>();
        // At alpha 0, Host.Texts skips the panel's texts and Host.Buttons skips its buttons. They
        // appear once the game raises the alpha.
        main.loadingProgress.alpha = 0;
        // A single-element array holding a legacy Text on the title's main screen.
        main.versionNumber = new[] { UI("Version", intro.mainScreenCanvasGroup.transform).AddComponent<Text>() };

        main.retryPanel = UI("Retry panel", root.transform).AddComponent<CanvasGroup>();
        main.retryPanel.alpha = 0;
        // With no target, no listener is wired here. The click is left to whatever the game
        // attaches to retryButton.
        main.retryButton = Button("Retry", main.retryPanel.transform, "Retry", null, null);

        main.questionPanel = UI("Question panel", root.transform).AddComponent<CanvasGroup>();
        main.questionPanel.alpha = 0;
        // The empty question text is not stored in a field here.
        Text("Question", main.questionPanel.transform, "");
        main.questionButton1 = Button("Yes", main.questionPanel.transform, "Yes", null, null);
        // As with the retry button, both answers get no listener here.
        main.questionButton2 = Button("No", main.questionPanel.transform, "No", null, null);
        return main;
    }

    // The title menu: Continue (or New game without a save) and the bottom buttons, then the
    // yes/no question that New game asks when a save exists.
    static GameIntro TitleMenu(Transform parent)
    {
        // The title menu is built under MAIN_PANEL and is shared, so other components' GameIntro
        // fields resolve to it.
        var go = UI("Game Intro", parent);
        go.AddComponent<CanvasGroup>();
        // As a cover, the menu, when fully visible, makes Host drop every text and button drawn
        // before it.
        Covers.Add(go);
        var intro = go.AddComponent<GameIntro>();
        Share(intro);

        intro.mainScreenCanvasGroup = UI("Main screen", go.transform).AddComponent<CanvasGroup>();
        var screen = intro.mainScreenCanvasGroup.transform;
        intro.gameLogo = UI("Logo", screen).AddComponent<Image>();
        intro.image = UI("Title image", screen).AddComponent<Image>();
        // The title image gets its own material from the "UI/Title image" shader.
        intro.image.material = new Material(Shader.Find("UI/Title image"));
        intro.attributionText = Text("Attribution", screen, "");
        intro.subtitlePanel = UI("Subtitle", screen, typeof(Image));
        intro.subtitleText = Text("Text", intro.subtitlePanel.transform, "");

        // Continue gets no label of its own. Host.Label joins the texts of its active children, so
        // it reads as whichever of the two info children is active and holds text, or else the
        // object name "Continue".
        var cont = Button("Continue", screen, null, intro, nameof(GameIntro.OnContinueClicked));
        cont.gameObject.AddComponent<CanvasGroup>();
        intro.continueButton = cont.gameObject;
        intro.newGameInfo = Text("New game info", cont.transform, "New game").gameObject;
        // A plain object holding the story text, so it can be shown or hidden as one.
        intro.continueStoryInfo = UI("Continue info", cont.transform);
        intro.continueStoryText = Text("Text", intro.continueStoryInfo.transform, "");
        intro.newGame_newStoriesInfo = Text("New stories info", screen, "").gameObject;
        // Created inactive, so the logger does not wake with the scene.
        UI("Loading log", screen, typeof(LoadingLogger)).SetActive(false);
        // The stamps the stories unlock (`>>> ui unlock-stamp=`), each shown once unlocked.
        foreach (var (id, place) in new[] { ("ayutthaya", "Ayutthaya"), ("chiangmai", "Chiang Mai") })
        {
            // Each stamp has an Image (added by UI) and a Stamp carrying its id. The place text
            // under it is what Host shows.
            var stamp = UI("Stamp " + id, screen, typeof(Image)).AddComponent<Stamp>();
            stamp.stampId = id;
            Text("Text", stamp.transform, place + " stamp");
        }

        intro.bottomButtons = UI("Bottom buttons", screen).AddComponent<CanvasGroup>();
        var bottom = intro.bottomButtons.transform;
        intro.newGameButton = Button("New game", bottom, "New game", intro, nameof(GameIntro.OnNewGameClicked)).gameObject;
        intro.optionsButton = Button("Options", bottom, "Options", intro, nameof(GameIntro.OnOptionsClicked)).gameObject;
        // Credits is wired to its handler but kept in no field.
        Button("Credits", bottom, "Credits", intro, nameof(GameIntro.OnCreditsClicked));
        intro.adButton = Button("More stories", bottom, "More stories", intro, nameof(GameIntro.OnAdClicked)).gameObject;
        intro.quitButton = Button("Quit", bottom, "Quit", intro, nameof(GameIntro.OnQuitClicked)).gameObject;
        // The quit button also carries a QuitButtonController on the same object.
        intro.quitButton.AddComponent<QuitButtonController>();

        // The question panel is a sibling of the main screen, so mainScreenCanvasGroup's alpha
        // does not affect it.
        intro.yesnoPanel = UI("Yes no panel", go.transform).AddComponent<CanvasGroup>();
        Text("Question", intro.yesnoPanel.transform, "Start a new game? The current journey will be lost.");
        Button("Yes", intro.yesnoPanel.transform, "Yes", intro, nameof(GameIntro.OnYesClicked));
        Button("No", intro.yesnoPanel.transform, "No", intro, nameof(GameIntro.OnNoClicked));
        return intro;
    }

    // The end panel that EndState fills in, with its restart button.
    static void EndScreen(EndState end, EndView view)
    {
        var t = view.transform;
        // The whole end view is a cover: once fully visible, it hides what was drawn before it.
        Covers.Add(view.gameObject);
        end.background = UI("background", t).AddComponent<Image>();
        end.scroll = UI("scroll", t).AddComponent<ScrollRect>();
        // The cast holds because UI always creates a RectTransform.
        end.scroll.content = (RectTransform)UI("content", end.scroll.transform).transform;
        var content = end.scroll.content;
        end.image = UI("image", content).AddComponent<Image>();
        end.imageAttribution = Text("imageAttribution", content, "");
        end.storyTitle = Text("storyTitle", content, "");
        end.storyState = Text("storyState", content, "");
        end.storyCredits = Text("storyCredits", content, "");
        // The restart component sits on its own object, and its button's click calls
        // OnClickRestartButton on it.
        var restart = UI("Restart", content).AddComponent<EndRestartButton>();
        Button("Button", restart.transform, "Restart", restart, nameof(EndRestartButton.OnClickRestartButton));
    }

    // ---------------------------------------------------------------- Game

    static GameState Game(Camera uiCamera, Camera worldCamera)
    {
        // The game's canvas wakes before the Game object, whose Awake hides parts of it. It is drawn
        // under the title menu, the end view and the other canvases; its settings view and fade panel
        // are canvases of their own drawn over all of them.
        var root = Root("Game UI");
        // Sorting order -1 puts this canvas before the order-0 roots in Host.Walk. A cover there,
        // such as the title menu at full alpha, clears what this canvas drew.
        root.AddComponent<Canvas>().sortingOrder = -1;
        // Game UI is created first, so it is earlier in roots and wakes before the Game object.
        var game = Root("Game").AddComponent<GameState>();
        Share(game);
        game.uiCamera = uiCamera;
        game.uiCanvas = (RectTransform)root.transform;
        // One StoryLayout per id, in Layouts order, so layouts[0] is "story".
        game.layouts = Layouts.Select(id => Layout(id, root.transform)).ToArray();
        // The backpack holds less than the sample's whole packing list; the suitcase holds it all.
        game.inventoryBagTypes = new[] { new InventoryBag { name = "backpack", size = 6 }, new InventoryBag { name = "suitcase", size = 20 } };

        var settingsView = UI("Settings view", root.transform).AddComponent<SettingsView>();
        // Nested canvas at order 1: drawn after the order-0 roots and before the fade panel at 2.
        Over(settingsView.gameObject, 1);
        game.settingsView = Share(settingsView);
        SettingsPanels(settingsView);
        // UI adds the CanvasGroup, Image and ButtonEx before SettingsButton, so the button's
        // clickable parts already exist when it is added.
        var settingsButton = UI("Settings button", root.transform, typeof(CanvasGroup), typeof(Image), typeof(ButtonEx)).AddComponent<SettingsButton>();
        game.settingsButton = Share(settingsButton);
        Label(settingsButton.gameObject, "Settings");

        // Shared, so any TimeDisplay field gets this object.
        Share(UI("Time", root.transform).AddComponent<TimeDisplay>());
        var packing = UI("Packing panel", root.transform);
        packing.AddComponent<CanvasGroup>();
        game.packingPanel = Share(packing.AddComponent<PackingPanel>());
        // Header is given the packing panel as parent; without one it would build under the store.
        game.packingPanel.optionsHeader = Header("optionsHeader", packing.transform);
        game.packingPanel.options = UI("options", packing.transform).AddComponent<VerticalLayoutGroup>();
        game.packingPanel.optionsCanvasGroup = game.packingPanel.options.gameObject.AddComponent<CanvasGroup>();
        game.packingPanel.backpackHeader = Header("backpackHeader", packing.transform);
        game.packingPanel.backpack = UI("backpack", packing.transform).AddComponent<VerticalLayoutGroup>();
        game.packingPanel.backpackCanvasGroup = game.packingPanel.backpack.gameObject.AddComponent<CanvasGroup>();
        game.packingPanel.buttons = UI("buttons", packing.transform).AddComponent<HorizontalLayoutGroup>();
        game.packingPanel.buttonsCanvasGroup = game.packingPanel.buttons.gameObject.AddComponent<CanvasGroup>();
        foreach (var group in new[] { game.packingPanel.backpackCanvasGroup, game.packingPanel.buttonsCanvasGroup })
        {
            // Each group gets a "show" fade from 0 to 1 and a "hide" fade from 1 to 0.
            Fade(group.gameObject, "show", 0, 1);
            Fade(group.gameObject, "hide", 1, 0);
        }
        // This button sits under the Game UI root, outside the packing panel, so the panel's
        // canvas groups do not change whether Host finds it clickable.
        game.packingPanel.smallInventoryButton = InventoryButton("Inventory button", root.transform, "Inventory");
        // Listen needs a Button on the object. InventoryButton's ButtonEx serves, as Button's
        // return type shows ButtonEx is a Button.
        Listen(game.packingPanel.smallInventoryButton.gameObject, game.packingPanel, nameof(PackingPanel.OnInventoryButtonPressed));
        game.packingPanel.exitButton = InventoryButton("Exit button", packing.transform, "Done");
        // A persistent listener that calls Hide(false) on the panel when Done is clicked.
        UnityEventTools.AddPersistentListener(game.packingPanel.exitButton.GetComponent<Button>().onClick, () => game.packingPanel.Hide(false));

        // Shared, so StoryIntroScreen fields anywhere resolve to this page.
        game.storyTitlePage = Share(TitlePage(root.transform));

        ((RectTransform)root.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        // The map canvas is nested in Game UI without override sorting, so Host walks it inside
        // the Game UI layer.
        var mapUI = UI("Map UI", root.transform);
        mapUI.AddComponent<Canvas>().worldCamera = uiCamera;
        ((RectTransform)mapUI.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        // It is sized to the screen just before this, like the Game UI root.
        game.mapUICanvas = (RectTransform)mapUI.transform;
        var manager = UI("Map choices", root.transform).AddComponent<MapChoicesManager>();
        game.mapChoicesManager = Share(manager);
        manager.cameraOperator = worldCamera.GetComponent<WorldCameraOperator>();
        // The map's extra choices go to the story layout's choice strip, layouts[0].
        manager.additionalChoices = game.layouts[0].alternativeChoiceGroupContainer;
        // The page arrows of every layout call the one manager.
        foreach (var layout in game.layouts)
        {
            Listen(layout.mapOverlay.leftArrow, manager, nameof(MapChoicesManager.PreviousPage));
            Listen(layout.mapOverlay.rightArrow, manager, nameof(MapChoicesManager.NextPage));
        }
        // Map widgets are placed under the map canvas.
        manager.cameraOperator.mapWidgetsParent = mapUI.transform;
        // The map canvas's size in its own units, against which the operator sizes the map widgets.
        manager.cameraOperator.referenceCanvasSize = ((RectTransform)mapUI.transform).sizeDelta;
        // The indicator pool is assigned later, in Pools, once the templates exist.
        manager.indicatorsManager = Share(UI("Map indicators", root.transform).AddComponent<MapIndicatorsManager>());
        manager.indicatorsManager.targetsParent = game.mapUICanvas;
        manager.indicatorsManager.viewport = game.mapUICanvas;

        // Both zoom buttons start inactive and call the same handler.
        game.specialButton_mapZoomIn = Button("Zoom in", root.transform, "Zoom in", game, nameof(GameState.OnSpecialButtonPressed)).gameObject;
        game.specialButton_mapZoomIn.SetActive(false);
        game.specialButton_mapZoomOut = Button("Zoom out", root.transform, "Zoom out", game, nameof(GameState.OnSpecialButtonPressed)).gameObject;
        game.specialButton_mapZoomOut.SetActive(false);

        var fade = UI("Fade panel", root.transform);
        // Order 2 places the fade panel over the settings view at 1 and over all order-0 roots.
        Over(fade, 2);
        fade.AddComponent<CanvasGroup>();
        Share(fade.AddComponent<FadePanel>());
        // A fully visible fade panel hides everything drawn before it, so the screen Host prints
        // is empty.
        Covers.Add(fade);
        return game;
    }

    // The story pack list with the chosen pack's title, text and map, and Start.
    static void PackChooser(StoryPackChooser chooser)
    {
        var t = chooser.transform;
        // The group sits on the chooser's own object, so its alpha governs the whole chooser.
        chooser.canvasGroup = chooser.gameObject.AddComponent<CanvasGroup>();
        // The chooser is a root without a canvas, so Host.Walk gives it order 0.
        Covers.Add(chooser.gameObject);
        chooser.bkgMap = UI("bkgMap", t).AddComponent<Image>();
        // The background map gets its own material from the "UI/Scrolling map" shader.
        chooser.bkgMap.material = new Material(Shader.Find("UI/Scrolling map"));
        chooser.storyMap = UI("storyMap", t).AddComponent<Image>();
        chooser.packs = UI("packs", t).AddComponent<VerticalLayoutGroup>();
        chooser.infoTitle = Text("infoTitle", t, "");
        chooser.infoText = Text("infoText", t, "");
        chooser.startButton = Button("startButton", t, "Start", chooser, nameof(StoryPackChooser.StartPack));
        chooser.startButton.gameObject.AddComponent<CanvasGroup>();
        // Only a "show" fade, from 0 to 1, is added to the start button.
        Fade(chooser.startButton.gameObject, "show", 0, 1);
    }

    // The traveller's HUD in the travel layout, shown by the "travel" snapshot.
    static void Hud(Player player, GameState game)
    {
        // First throws if no layout has the id "travel". Layouts contains it, so it is found.
        var hud = UI("HUD", game.layouts.First(l => l.id == "travel").canvasGroup.transform);
        // The HUD starts inactive and is shown only through the "travel" snapshot below.
        hud.SetActive(false);
        // This is the only snapshot, and it hides nothing.
        game.snapshots = new[] { new UILayoutSnapshot { name = "travel", show = new[] { hud }, hide = new GameObject[0] } };
        player.LocationText = Text("LocationText", hud.transform, "");
        player.DateText = Text("DateText", hud.transform, "");
        player.MoneyText = Text("MoneyText", hud.transform, "");
        player.MoodText = Text("MoodText", hud.transform, "");
        player.StoryDescText = Text("StoryDescText", hud.transform, "");
        // Each bar is an Image with its text as a child.
        player.energyBar = UI("energyBar", hud.transform).AddComponent<Image>();
        player.energyText = Text("energyText", player.energyBar.transform, "");
        player.stressBar = UI("stressBar", hud.transform).AddComponent<Image>();
        player.stressText = Text("stressText", player.stressBar.transform, "");
    }

    // What the sample story's scene holds: the river route and the temple label on the map, and
    // (in the game) the notebook panel.
    static void StoryScene(GameState game)
    {
        var route = Root("river_route").AddComponent<MapPath>();
        // Three latitude/longitude points, each stored with its text form and marked valid.
        foreach (var (lat, lon) in new[] { (13.7563f, 100.5018f), (14.0f, 100.53f), (14.3532f, 100.5689f) })
            route.positions.Add(new LatLonParser { latlon = new LatLon(lat, lon), inputString = $"{lat},{lon}", valid = true });
        route.settings.color = new Color(0.3f, 0.5f, 0.9f);
        route.settings.width = 0.002f;
        // Called directly, as Unity's editor calls OnValidate after a serialized value changes.
        route.OnValidate();

        // The label object sits under a separate "Locations" root.
        var wat = UI("@wat", Root("Locations").transform).AddComponent<MapPathLabel>();
        wat.alignment = LabelAlignment.Global;
        wat.position = new LatLonParser { latlon = new LatLon(14.3559f, 100.5587f), inputString = "14.3559,100.5587", valid = true };
        // The label's single text entry.
        wat.texts.Add(new LabelText { text = "->wat_label" });
        // The tile setup tool stops here, without the notebook or sound banks, which need the
        // game.
        if (game == null)
            return;

        var notes = UI("Notebook", game.uiCanvas).AddComponent<BasicPanel>();
        // The panel's Name is "notes".
        notes.Name = "notes";
        Text("Title", notes.transform, "Notebook");
        var close = UI("Close", notes.transform, typeof(Image)).AddComponent<DivertButton>();
        // The string is assigned as written.
        close.VariableAssignments = "notebookPage=market";
        Label(close.gameObject, "Close the notebook");

        // The sound banks of the city and of the road (`>>> audio switch=`), sharing the common bank.
        var banks = Root("Sound banks").AddComponent<SoundBankSwitcher>();
        // Each option's loader loads the common bank plus its own. For example, "city" loads
        // SoundBank_Common and SoundBank_City.
        banks.options = new[] { ("city", "SoundBank_City"), ("travel", "SoundBank_Travel") }.Select(o => {
            var loader = UI(o.Item1, banks.transform).AddComponent<FMODUnity.StudioBankLoader>();
            loader.Banks = new List<string> { "SoundBank_Common", o.Item2 };
            return new SoundBankParams { name = o.Item1, studioBankLoader = loader };
        }).ToArray();
    }

    // One story layout: its canvas group (faded in by its "show" animation) with the scrolling story column and backgrounds.
    static StoryLayout Layout(string id, Transform parent)
    {
        var group = UI("Layout " + id, parent);
        // StoryLayout is built with new, not added as a component. Its members are set here and in
        // Game.
        var layout = new StoryLayout { id = id, canvasGroup = group.AddComponent<CanvasGroup>() };
        Fade(group, "show", 0, 1);
        layout.backgroundCanvasGroup = UI("Background", group.transform, typeof(Image)).AddComponent<CanvasGroup>();
        // The background Image takes its colour from the palette's "background" entry.
        Palette(layout.backgroundCanvasGroup.gameObject, ("Image/color", "background"));
        layout.backgroundFaderCanvasGroup = UI("Background fader", group.transform, typeof(Image)).AddComponent<CanvasGroup>();
        layout.extraBackgroundForResources = UI("Resources background", group.transform, typeof(Image)).AddComponent<CanvasGroup>();
        // The first background layout is the background object's own RectTransform.
        layout.backgroundLayout0 = (RectTransform)layout.backgroundCanvasGroup.transform;
        // Add reuses a component that is already there instead of adding a second one.
        layout.attribution = Add<Attribution>(UI("Attribution", group.transform));
        var scroll = UI("Scroll View", group.transform);
        var viewport = UI("Viewport", scroll.transform);
        ((RectTransform)viewport.transform).sizeDelta = new Vector2(600, 500);
        var content = UI("Content", viewport.transform, typeof(VerticalLayoutGroup));
        // The scroll view's content is the column that holds the ContentManager.
        scroll.AddComponent<ScrollRectEx>().content = (RectTransform)content.transform;
        layout.contentManager = content.AddComponent<ContentManager>();
        layout.contentParent = (RectTransform)content.transform;
        layout.mapOverlay = UI("Map overlay", group.transform).AddComponent<MapOverlayHUD>();
        layout.mapOverlay.leftArrow = Button("Previous page", layout.mapOverlay.transform, "Previous page", null, null).gameObject;
        layout.mapOverlay.rightArrow = Button("Next page", layout.mapOverlay.transform, "Next page", null, null).gameObject;
        // Both arrows start inactive.
        layout.mapOverlay.leftArrow.SetActive(false);
        layout.mapOverlay.rightArrow.SetActive(false);
        layout.alternativeChoiceGroupContainer = Add<ChoiceGroupContainerView>(UI("Choices strip", group.transform, typeof(CanvasGroup)));
        layout.alternativeChoiceGroupContainer.choiceGroupId = "@choices";
        // Only the "story" layout's strip adds itself to the game state on Awake.
        layout.alternativeChoiceGroupContainer.addToGameStateOnAwake = id == Layouts[0];
        layout.interactivityInfo = UI("Interactivity info", group.transform);
        // Paragraph is the default content prefab. The three ids below pick other templates, and
        // only "header" uses the header colours.
        layout.contentViewPrefab = ContentPrefab("Paragraph", false);
        layout.contentViewPrefabs = new[] {
            new ContentViewPrefabDefinition { id = "header", prefab = ContentPrefab("Header", true) },
            new ContentViewPrefabDefinition { id = "small", prefab = ContentPrefab("Small", false) },
            new ContentViewPrefabDefinition { id = "quote", prefab = ContentPrefab("Quote", false) },
        };
        return layout;
    }

    // The pause and options panels, each button wired as SettingsView's scene wires it.
    static void SettingsPanels(SettingsView view)
    {
        var pause = UI("pausePanel", view.transform);
        // The pause panel and the options panel are each covers, so either one, fully visible,
        // hides the game behind it.
        Covers.Add(pause);
        view.pausePanelCanvasGroup = pause.AddComponent<CanvasGroup>();
        // Text fields of the view are set directly. Unset ones are left to Fill.
        view.desc = Text("desc", pause.transform, "");
        view.perc = Text("perc", pause.transform, "");
        view.resumeButton = Button("resumeButton", pause.transform, "Resume", view, nameof(SettingsView.OnClickResumeButton));
        Button("Restart", pause.transform, "Restart", view, nameof(SettingsView.OnClickRestartButton));
        Button("Options", pause.transform, "Options", view, nameof(SettingsView.OnClickOptionsButton));
        Button("Quit", pause.transform, "Quit", view, nameof(SettingsView.OnClickQuitButton)).gameObject.AddComponent<QuitButtonController>();

        var options = UI("optionsPanel", view.transform);
        Covers.Add(options);
        view.optionsPanelCanvasGroup = options.AddComponent<CanvasGroup>();
        // Each slider is named after a field. If SettingsView has a Slider field of that name,
        // Fill's case-insensitive child lookup fills it with this slider instead of making a new
        // one.
        foreach (var (field, label) in new[] {
            ("musicVol", "Music volume"), ("sfxVol", "Sound effects volume"), ("textSpeed", "Text speed"), ("paragraphSpeed", "Paragraph speed") })
            Label(UI(field, options.transform, typeof(Slider)), label);
        // These buttons get no listener here. Their names let Fill's lookup match SettingsView
        // fields of the same name.
        foreach (var (field, label) in new[] {
            ("muteOn", "Mute on"), ("muteOff", "Mute off"), ("windowedOn", "Windowed on"), ("windowedOff", "Windowed off"),
            ("contrastOn", "Contrast on"), ("contrastOff", "Contrast off"),
            ("showGameInfoOn", "Emotional states on"), ("showGameInfoOff", "Emotional states off"),
            ("showGameInfo2On", "Costs on"), ("showGameInfo2Off", "Costs off"), ("achievements", "Achievements") })
            Button(field, options.transform, label, null, null);
        // The resolution and analytics controls sit inside their own panels, so each group can be
        // shown or hidden as one.
        view.resolutionPanel = UI("resolutionPanel", options.transform);
        view.resolution = Text("resolution", view.resolutionPanel.transform, "");
        Button("resPrev", view.resolutionPanel.transform, "Previous resolution", null, null);
        Button("resNext", view.resolutionPanel.transform, "Next resolution", null, null);
        view.analyticsPanel = UI("analyticsPanel", options.transform);
        Button("analyticsOn", view.analyticsPanel.transform, "Analytics on", null, null);
        Button("analyticsOff", view.analyticsPanel.transform, "Analytics off", null, null);
        Button("Restore defaults", options.transform, "Restore defaults", view, nameof(SettingsView.OnClickOptionsRestoreSettingsButton));
        view.optionsBackButton = Button("optionsBackButton", options.transform, "Back", view, nameof(SettingsView.OnClickOptionsBackButton));
    }

    // The story title page, faded in by its "start" animation and out by "end" after Continue.
    static StoryIntroScreen TitlePage(Transform parent)
    {
        var go = UI("Story title page", parent);
        go.AddComponent<CanvasGroup>();
        // A cover: once the title page is fully visible, Host hides what was drawn before it.
        Covers.Add(go);
        var page = go.AddComponent<StoryIntroScreen>();
        // The "start" fade runs from 0 to 1 and the "end" fade from 1 to 0.
        Fade(go, "start", 0, 1);
        Fade(go, "end", 1, 0);
        page.bkg = UI("bkg", go.transform).AddComponent<Image>();
        page.img = UI("img", go.transform).AddComponent<Image>();
        page.title = Text("title", go.transform, "");
        page.location = Text("location", go.transform, "");
        page.attributionText = Text("attributionText", go.transform, "");
        Button("Continue", go.transform, "Continue", page, nameof(StoryIntroScreen.Continue));
        return page;
    }

    // A nested canvas drawn by its own sorting order.
    static void Over(GameObject go, int order)
    {
        var canvas = go.AddComponent<Canvas>();
        // Override sorting makes Host.Walk treat this object as a separate layer ordered by
        // sortingOrder.
        canvas.overrideSorting = true;
        canvas.sortingOrder = order;
    }

    /// <summary>
    /// Adds an RTAnimator that fades the object's group alpha from `from` to `to` under the given
    /// id. An object may carry several, such as "show" and "hide".
    /// </summary>
    static RTAnimator Fade(GameObject go, string id, float from, float to)
    {
        var anim = go.AddComponent<RTAnimator>();
        anim.id = id;
        // Only group alpha is animated, not colour.
        anim.useInitialColor = false;
        anim.useGroupAlpha = true;
        anim.initialGroupAlpha = from;
        anim.targetGroupAlpha = to;
        return anim;
    }

    // The debug overlay: the switcher strip its tiles go in, and the viewer each panel fills
    // (name, filter field, list), with the prefabs of its rows, buttons and tiles; and the debug
    // widgets' button that opens the actions panel.
    static void DebugPanels(WanderlustDebugParadise debug)
    {
        // The debug prefabs are templates under the inactive store.
        debug.Prefab_VarElement = UI("Var element", store).AddComponent<Text>();
        // The button element has an Image and a legacy Text child.
        debug.Prefab_ButtonElement = UI("Button element", store, typeof(Image)).AddComponent<Button>();
        UI("Text", debug.Prefab_ButtonElement.transform).AddComponent<Text>();
        // The tile is a GameObject template with an Image and a Button.
        debug.Prefab_switcherTile = UI("Switcher tile", store, typeof(Image), typeof(Button));
        UI("Text", debug.Prefab_switcherTile.transform).AddComponent<Text>();
        UI("Switcher", debug.transform, typeof(HorizontalLayoutGroup));
        var viewer = UI("Universal Viewer", debug.transform);
        UI("Name", viewer.transform).AddComponent<Text>();
        UI("Filter", viewer.transform, typeof(Image)).AddComponent<InputField>();
        // Builds the chain Scroll View / Viewport / List under the viewer, with the list laid out
        // vertically.
        UI("List", UI("Viewport", UI("Scroll View", viewer.transform).transform).transform, typeof(VerticalLayoutGroup));
        // The toggle is a separate root. Its one button calls ToggleDebugButtons.
        var widgets = Root("Debug widgets").AddComponent<ToggleDebugWidgets>();
        Button("Debug", widgets.transform, "Debug", widgets, nameof(ToggleDebugWidgets.ToggleDebugButtons));
    }

    // ---------------------------------------------------------------- globe

    static WorldMapGlobe Globe(out Camera worldCamera, out GlobeCamera globeCamera)
    {
        var root = Root("WorldMapGlobe");
        // A collider is added to the globe root before the WorldMapGlobe component.
        root.AddComponent<Collider>();
        var globe = root.AddComponent<WorldMapGlobe>();
        Share(globe);
        // The camera is its own root, created after the globe, so it wakes after it.
        var camGo = Root("Main Camera");
        worldCamera = camGo.AddComponent<Camera>();
        camGo.AddComponent<PostProcessingBehaviour>();
        globeCamera = camGo.AddComponent<GlobeCamera>();
        // The globe camera refers to the globe root's transform.
        globeCamera.globe = root.transform;
        // The globe's sphere radius (0.5 at scale 1): the camera's platform sits on the surface.
        globeCamera.radius = 0.5f;
        // The camera's current parameters are a freshly created, default asset.
        globeCamera.cur = ScriptableObject.CreateInstance<NewGlobeCameraParams>();
        Share(globeCamera);
        // The operator lives on the camera object. Game and BuildTileSetup read it back with
        // GetComponent.
        Share(camGo.AddComponent<WorldCameraOperator>());
        globe.mainCamera = worldCamera;
        return globe;
    }

    // ---------------------------------------------------------------- prefabs and pools

    static void PrefabObjects(Prefabs p)
    {
        p.emotionViewPrefab = ContentPrefab("Margin", false);
        p.choiceMarginViewPrefab = ContentPrefab("Choice margin", false);
        UI("icon", p.choiceMarginViewPrefab.transform, typeof(Image));
        // The choice margin is attached at its middle right.
        p.choiceMarginViewPrefab.gameObject.AddComponent<UIAttacher>().anchor = TextAnchor.MiddleRight;
        p.gameplayInfoViewPrefab = ContentPrefab("Info", false);
        // This info prefab is a ContentView marked as gameplay info.
        p.gameplayInfoViewPrefab.isGameplayInfo = true;
        p.chevronViewPrefab = Chevron();
        // A bottom spacer with only a LayoutElement.
        p.contentBottomPrefab = UI("Content bottom", store, typeof(LayoutElement));

        p.descriptionWidgetPrefab = Widget("Description widget");
        p.mappinWidgetPrefab = Widget("Mappin widget");
        p.mappinWidgetEndRoutePrefab = Widget("Mappin widget end route");
        p.descriptionWidgetElementPrefab = WidgetText("Description element");
        p.descriptionWidgetHeaderPrefab = WidgetText("Description header");
        p.mappinWidgetElementPrefab = WidgetText("Mappin element");
        p.mappinWidgetHeaderPrefab = WidgetText("Mappin header");

        // Both route materials use the "Unlit/Color" shader, each as its own material.
        p.RouteMaterial_Default = new Material(Shader.Find("Unlit/Color"));
        p.RouteMaterial_Dotted = new Material(Shader.Find("Unlit/Color"));
        p.playerLocationIndicatorPrefab = Marker("Player location");
        p.playerLocationIndicatorPrefab_Trip = Marker("Player location trip");

        p.inventoryHeaderPrefab = Header("Inventory header");
        p.packHeaderPrefab = Header("Pack header");
        p.inventoryItemPrefab = Item("Inventory item");
        p.packItemPrefab = Item("Pack item");
        // Without a label, Host shows this button by its object name, "Bag button".
        p.inventoryButtonPrefab = InventoryButton("Bag button", store, null);
        p.inventoryIconPrefab = UI("Inventory icon", store).AddComponent<Image>();
        // The inventory icon also carries an SLayout, with an "icon_fill" image as its child.
        p.inventoryIconPrefab.gameObject.AddComponent<SLayout>();
        UI("icon_fill", p.inventoryIconPrefab.transform, typeof(Image));

        // The market sign that the sample's `>>> easy-anim market_sign` timeline shows over the map.
        var sign = UI("Market sign", store, typeof(CanvasGroup));
        Text("Text", sign.transform, "MANGO 60 BAHT");
        // Stored in Resources.Prefabs under that path key. The sign stays under the inactive
        // store.
        Resources.Prefabs["easy/market_sign_prefab"] = sign;

        // The three cursor textures are blank 32×32 textures.
        p.cursor = new Texture2D(32, 32);
        p.cursorButtonOver = new Texture2D(32, 32);
        p.cursorButtonPressed = new Texture2D(32, 32);
    }

    // The named pools: story and map choice containers, choice groups, choices per layout, indicators.
    static void Pools(Pools pools)
    {
        var list = new List<PoolDescription>();
        // Each pool gets an object under Pools, with its prefab set to the template's transform,
        // and is recorded by name. The list keeps the order of the calls.
        void Pool(string name, Component prefab)
        {
            var pool = UI(name, pools.transform).AddComponent<ObjectPool>();
            pool.prefab = prefab.transform;
            list.Add(new PoolDescription { name = name, pool = pool });
        }

        // The story container's choice group id is "@story".
        Pool("StoryChoiceContainer", Container("Story choice container", "@story"));
        // The empty id makes Container build this as a map container.
        Pool("mapChoiceContainer", Container("Map choice container", ""));
        Pool("story choice group", Group("Story choice group", typeof(VerticalLayoutGroup)));
        Pool("horizontal choice group", Group("Horizontal choice group", typeof(HorizontalLayoutGroup)));
        // One pool per layout and kind, named "<layout>_<kind>Choice", each with its own template.
        foreach (var layout in Layouts)
            foreach (var kind in ChoiceKinds)
                Pool($"{layout}_{kind}Choice", Choice(kind + "Choice"));
        var indicator = UI("Map indicator", store).AddComponent<MapIndicator>();
        // The indicator pool is added last, which the indicator manager relies on below.
        Pool("indicators", indicator);
        // Pools receives its descriptions in creation order.
        pools.pools = list.ToArray();
        // First throws if no MapIndicatorsManager was shared, so Game must run before this.
        var manager = (MapIndicatorsManager)Fill.Shared.First(s => s is MapIndicatorsManager);
        // The last pool in the list is the indicators pool, added just above.
        manager.indicatorPool = list.Last().pool;
    }

    /// <summary>
    /// Builds a paragraph template: a CanvasGroup, a LayoutElement and a ContentView whose 600-wide
    /// text child wraps as the story column does.
    /// </summary>
    static ContentView ContentPrefab(string name, bool header)
    {
        var go = UI(name, store, typeof(CanvasGroup), typeof(LayoutElement));
        var view = go.AddComponent<ContentView>();
        view.effect = ContentEffect.animating_new;
        view.computeHeight = true;
        view.isHeader = header;
        view.waitForContentManagerTween = true;
        view.waitForPreviousLine = true;
        // Opaque, as the prefab holds them: the palette sets their RGB and keeps their alpha.
        view.wetColor = view.driedColor = Color.white;
        // As wide as the story column (the viewport's 600), so a line wraps into rows as it does there.
        Text("Text", go.transform, "").rectTransform.sizeDelta = new Vector2(600, 100);
        // Headers use "header" for both colours. Other content goes from "text" while new to "text
        // dim" once dried.
        Palette(go, ("ContentView/wetColor", header ? "header" : "text"), ("ContentView/driedColor", header ? "header" : "text dim"));
        return view;
    }

    static ChevronButtonView Chevron()
    {
        // UI adds the Button, which the Listen call below needs.
        var go = UI("Chevron", store, typeof(Button), typeof(LayoutElement));
        var chevron = go.AddComponent<ChevronButtonView>();
        chevron.imageVariants = new[] { UI("Standard", go.transform).AddComponent<Image>(), UI("End of story", go.transform).AddComponent<Image>() };
        // Only the first variant, "Standard", starts active.
        chevron.imageVariants[1].gameObject.SetActive(false);
        Listen(go, chevron, nameof(ChevronButtonView.OnClick));
        return chevron;
    }

    static ChoiceGroupContainerView Container(string name, string id)
    {
        var go = UI(name, store, typeof(CanvasGroup));
        var container = go.AddComponent<ChoiceGroupContainerView>();
        container.choiceGroupId = id;
        // An empty id marks a map container. These containers attach at their lower centre, are
        // sized for the map, do not wait for the previous line, and turn off off-screen.
        if (id == "")
        {
            go.AddComponent<UIAttacher>().anchor = TextAnchor.LowerCenter;
            go.AddComponent<MapElementSizeCalculator>();
            container.waitForPreviousLine = false;
            container.disableIfOutOfScreen = true;
        }
        return container;
    }

    static ChoiceGroupView Group(string name, Type layoutGroup)
    {
        // The layout group type is the caller's choice: vertical for story groups, horizontal for
        // the other.
        var go = UI(name, store, layoutGroup);
        return go.AddComponent<ChoiceGroupView>();
    }

    // A choice button: its text, and the cost badges the choice's tags fill in.
    static ChoiceView Choice(string name)
    {
        // UI adds the ButtonEx, so Listen finds a Button. The palette's "choice" colour goes on
        // the Image.
        var go = UI(name, store, typeof(CanvasGroup), typeof(Image), typeof(ButtonEx), typeof(HorizontalLayoutGroup));
        var view = go.AddComponent<ChoiceView>();
        Listen(go, view, nameof(ChoiceView.OnClick));
        Palette(go, ("Image/color", "choice"));
        var textLayout = UI("Text layout", go.transform, typeof(HorizontalLayoutGroup));
        Text("Text", textLayout.transform, "");
        var costs = UI("costs", go.transform, typeof(HorizontalLayoutGroup));
        // Four cost widgets, named costWidget_money, costWidget_time, costWidget_stress and
        // costWidget_energy, each with an icon and a text.
        foreach (var cost in new[] { "money", "time", "stress", "energy" })
        {
            var widget = UI("costWidget_" + cost, costs.transform, typeof(CanvasGroup));
            UI("icon", widget.transform, typeof(Image));
            Text("Text", widget.transform, "");
            widget.AddComponent<ChoiceCostWidget>();
        }
        return view;
    }

    static DescriptionWidget Widget(string name)
    {
        var go = UI(name, store, typeof(CanvasGroup), typeof(VerticalLayoutGroup));
        // The MapAttacher is added before the DescriptionWidget.
        go.AddComponent<MapAttacher>();
        var widget = go.AddComponent<DescriptionWidget>();
        // Element and header texts go under this "Texts" child.
        widget.textParent = UI("Texts", go.transform, typeof(VerticalLayoutGroup)).transform;
        return widget;
    }

    static Transform WidgetText(string name)
    {
        var go = UI(name, store, typeof(HorizontalLayoutGroup));
        UI("icon", go.transform, typeof(Image));
        Text("Text", go.transform, "");
        return go.transform;
    }

    /// <summary>
    /// A map marker template: an icon child, a CanvasGroup and a MapAttacher, which is returned.
    /// </summary>
    static MapAttacher Marker(string name)
    {
        var go = UI(name, store, typeof(CanvasGroup));
        UI("icon", go.transform, typeof(Image));
        return go.AddComponent<MapAttacher>();
    }

    static InventoryButton InventoryButton(string name, Transform parent, string label)
    {
        // With a null label there is no text child, and Host falls back to the object's name.
        var go = UI(name, parent, typeof(CanvasGroup), typeof(Image), typeof(ButtonEx));
        if (label != null)
            Label(go, label);
        return go.AddComponent<InventoryButton>();
    }

    static HeaderWidget Header(string name, Transform parent = null)
    {
        // Without a parent, the header is built as a template under the store.
        var go = UI(name, parent ?? store);
        Text("Text", go.transform, "");
        UI("line", go.transform, typeof(Image));
        return go.AddComponent<HeaderWidget>();
    }

    static InventoryItemWidget Item(string name)
    {
        var go = UI(name, store, typeof(HorizontalLayoutGroup));
        var item = go.AddComponent<InventoryItemWidget>();
        item.layout_text = (RectTransform)UI("layout_text", go.transform).transform;
        item.nameText = Text("nameText", item.layout_text, "");
        item.layout_button = (RectTransform)UI("layout_button", go.transform).transform;
        // The clickable part is the layout_button child, not the item's own object.
        item.button = item.layout_button.gameObject.AddComponent<ButtonEx>();
        item.nameText2 = Text("nameText2", item.layout_button, "");
        return item;
    }

    // ---------------------------------------------------------------- helpers

    static GameObject Root(string name)
    {
        // Roots start inactive, so their components do not wake until a build activates them in
        // roots order.
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    /// A new active UI object (RectTransform) under parent, with the given components.
    public static GameObject UI(string name, Transform parent, params Type[] components)
    {
        // Each UI object gets a RectTransform, unlike Root's objects, which it adds no components
        // to. SetParent with false keeps the object's local values rather than its world position.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        // Components are added through Add, so a type that is already present is not added twice.
        foreach (var t in components)
            Add(go, t);
        return go;
    }

    /// Adds a component unless the object has one (AddComponent adds the components it requires).
    public static Component Add(GameObject go, Type t)
    {
        var c = go.GetComponent(t);
        // For example, Add(go, typeof(CanvasGroup)) on an object that already has one returns that
        // one.
        return c != null ? c : go.AddComponent(t);
    }

    /// <summary>
    /// The cast holds because Add returns a component of type t.
    /// </summary>
    static T Add<T>(GameObject go) where T : Component => (T)Add(go, typeof(T));

    /// <summary>
    /// Texts are TextMeshPro components, which Host reads through TMP_Text.
    /// </summary>
    public static TextMeshProUGUI Text(string name, Transform parent, string text)
    {
        var t = UI(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    /// A button showing `label`, clicking `target.method` when a target is given.
    public static Button Button(string name, Transform parent, string label, Component target, string method)
    {
        // The Image comes first, then ButtonEx, returned as its Button type.
        var go = UI(name, parent, typeof(Image));
        var button = go.AddComponent<ButtonEx>();
        // A null label adds no text child, and a null target wires no listener.
        if (label != null)
            Label(go, label);
        if (target != null)
            Listen(go, target, method);
        return button;
    }

    /// <summary>
    /// The label is a TMP text child named "Text". Host.Label joins the texts of a button's active
    /// children.
    /// </summary>
    public static void Label(GameObject button, string label)
    {
        Text("Text", button.transform, label);
    }

    // The button's onClick calls target.method, wired as a scene or prefab wires it (cloned with it).
    static void Listen(GameObject button, Component target, string method)
    {
        // CreateDelegate throws an ArgumentException unless `method` names a method on `target`
        // that matches UnityAction: no parameters and a void return.
        var call = (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, method);
        // GetComponent returns null, and the call throws, unless the object has a Button or a
        // subclass such as ButtonEx.
        UnityEventTools.AddPersistentListener(button.GetComponent<Button>().onClick, call);
    }

    // Colours the object from the current palette: (component/member path, palette colour name).
    static void Palette(GameObject go, params (string path, string colour)[] fields)
    {
        var apply = go.AddComponent<ApplyPalette>();
        // Each entry pairs a component/member path with a palette colour name.
        foreach (var (path, colour) in fields)
            apply.fields.Add(new ColorPropertyPath { path = path, colorName = colour });
    }

    static T Share<T>(T c) where T : Component
    {
        // Fill takes the first shared component that a field's type accepts, so the order of Share
        // calls decides which object wins when two would fit.
        Fill.Shared.Add(c);
        return c;
    }
}

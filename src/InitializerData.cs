/*
 * Keeps the chosen story, the current story pack and the unlocked and completed story lists, and
 * reads and writes them as one "initializer-data" group through a Serializer. Init fixes the
 * screen orientation, builds an id lookup of the product's story definitions, copies
 * initialStoryId into chosenStoryId and additively loads scenes. LoadScenes adds the common
 * scenes, then the portrait or landscape list, then the chosen story's own scene, skipping names
 * that are already valid. GetCurrentStory and SetupInk read the lookup, which only Init fills, so
 * both find nothing before Init has run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using Naninovel;
using UnityEngine.Events;
using Malee.List;
using Malee;
using System;

public class InitializerData : MonoSingleton<InitializerData>
{
    /// <summary>
    /// Story in play and the key into storyDefinitionsDict; Init overwrites it with initialStoryId,
    /// and IntroState may replace it afterwards.
    /// </summary>
    public string chosenStoryId;
    /// <summary>
    /// Starting story, saved with the other fields; SetDefaultStoryPack fills it from the first
    /// story pack when it is blank.
    /// </summary>
    internal string initialStoryId;

    /// <summary>
    /// Keyed by StoryDefinition.id; if two definitions share an id, the later one in the product
    /// list wins.
    /// </summary>
    [HideInInspector]
    public Dictionary<string, StoryDefinition> storyDefinitionsDict = new Dictionary<string, StoryDefinition>();
    /// <summary>
    /// GetCurrentPack matches this against the pack ids, so it must name an existing pack.
    /// </summary>
    internal string packId = "wanderlust";
    [Reorderable]
    public StringList unlockedStories = new StringList();
    /// <summary>
    /// CompleteCurrentStory adds to this list and never adds the same id twice.
    /// </summary>
    [Reorderable]
    public StringList completedStories = new StringList();

    // Serialized Fields

    [Header("Save files")]
    public bool exportEverySave;

    [Header("Product definition")]
    public WanderlustProductDefinition product;

    [Header("Scenes")]
    [Reorderable]
    public StringList mainSceneNames;
    [Reorderable]
    public StringList mainSceneNames_horiz;
    [Reorderable]
    public StringList mainSceneNames_vert;
    public static StorypackDefinition GetCurrentPack()
    {
        // First throws InvalidOperationException when no pack carries packId.
        return Instance.product.storyPacks.storypackDefinitions.First(p => p.id == Instance.packId);
    }

    public void Serialize(Serializer s)
    {
        // Each field is read or written under its name inside the group, which must be closed by
        // EndGroup.
        s.BeginGroup("initializer-data");
        s.Serialize("chosenStoryId", ref chosenStoryId);
        s.Serialize("initialStoryId", ref initialStoryId);
        s.Serialize("packId", ref packId);
        s.Serialize("unlockedStories", ref unlockedStories);
        s.Serialize("completedStories", ref completedStories);
        s.EndGroup();
    }

    public StoryDefinition GetCurrentStory()
    {
        // Dictionary indexing throws KeyNotFoundException for an unknown id, which also happens
        // before Init fills the lookup, and ArgumentNullException for a null id.
        return storyDefinitionsDict[chosenStoryId];
    }
    public void CompleteCurrentStory()
    {
        // The Contains check makes repeated calls for the same story leave a single entry.
        if (!completedStories.Contains(chosenStoryId))
        {
            completedStories.Add(chosenStoryId);
        }
    }

    public void SetupInk(string storyId)
    {
        // An empty or unknown id, a missing "Game" object or a missing GameState component each
        // end the call quietly, with nothing changed.
        if (storyId == null || storyId == "")
            return;

        if (!storyDefinitionsDict.ContainsKey(storyId))
            return;

        Debug.Log("setup ink");

        string storyPath = storyDefinitionsDict[storyId].storyPath;

        var game = GameObject.Find("Game");
        if (game == null)
            return;

        GameState gameState = game.GetComponent<GameState>();
        if (gameState == null)
            return;

        // Only the file name of storyPath is used, so "ink/intro.json" loads Resources path
        // "story/intro"; the folder part is ignored. On failure storyJSON has already been set to
        // null.
        gameState.storyJSON = Resources.Load<TextAsset>("story/" + System.IO.Path.GetFileNameWithoutExtension(storyPath));
        if (gameState.storyJSON == null) {
            Debug.LogError("Invalid JSON file: " + storyPath);
            return;
        }

        Debug.Log("Setting story JSON file: " + storyPath);
    }

    public void LoadScenes()
    {
        Debug.Log("load scenes");

        // scenes common for all stories
        foreach (var sceneName in mainSceneNames)
        {
            // A scene that is already valid is skipped, so common scenes are not loaded a second
            // time.
            if (SceneManager.GetSceneByName(sceneName).IsValid() == false)
            {
                Debug.Log("loading " + sceneName);
                SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
                LoadingLogger.AddMessage(string.Format("Loaded {0}", sceneName));
            }
        }

        // orientation-specific scenes
        var names = (WanderlustPlatform.vertical ? mainSceneNames_vert : mainSceneNames_horiz);
        foreach (var sceneName in names)
        {
            if (SceneManager.GetSceneByName(sceneName).IsValid() == false)
            {
                Debug.Log("loading " + sceneName);
                SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
                LoadingLogger.AddMessage(string.Format("Loaded {0}", sceneName));
            }
        }

        // story-specific scene
        if (chosenStoryId == null || chosenStoryId == "")
            return;

        Debug.Log("Looking for sceneDefinition of " + chosenStoryId);
        // Looked up in the product list, not in storyDefinitionsDict; an id with no definition
        // loads no story scene.
        var scene = product.stories.storyDefinitions.FirstOrDefault(def => def.id == chosenStoryId);

        if (scene != null)
        {
            if (SceneManager.GetSceneByName(scene.sceneName).IsValid() == false)
            {
                Debug.Log("loading " + scene.sceneName);
                SceneManager.LoadScene(scene.sceneName, LoadSceneMode.Additive);
                LoadingLogger.AddMessage(string.Format("Loaded {0}", scene.sceneName));
            }
        }

    }

    void SetDeviceOrientation()
    {
        // Portrait locks rotation to upright portrait only; otherwise both landscape sides are
        // allowed and portrait is blocked.
        if (WanderlustPlatform.vertical)
        {
            Screen.orientation = ScreenOrientation.Portrait;
            Screen.autorotateToPortrait = true;
            Screen.autorotateToPortraitUpsideDown = false;
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;
            return;
        }
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
    }

    public override void Init()
    {
        SetDeviceOrientation();
        LoadingLogger.Initialize();

        // The lookup is filled before chosenStoryId is set, so story queries work once Init
        // returns.
        foreach (var def in product.stories.storyDefinitions)
        {
            storyDefinitionsDict[def.id] = def;
        }

        PlayerSaveManager.exportEverySave = exportEverySave;

        // Any chosenStoryId set before Init is replaced here.
        chosenStoryId = initialStoryId;

        LoadScenes();

        // everything is ready, continue intro
        LoadingLogger.AddMessage("Initialized.");
    }

    public void SetDefaultStoryPack()
    {
        // Applied only while initialStoryId is blank; then pack and initial story both come from
        // the first pack, and indexing throws if there are no packs. A non-blank initialStoryId
        // leaves packId unchanged.
        if (string.IsNullOrWhiteSpace(initialStoryId))
        {
            packId = product.storyPacks.storypackDefinitions[0].id;
            initialStoryId = product.storyPacks.storypackDefinitions[0].initialStoryId;
        }
    }
}

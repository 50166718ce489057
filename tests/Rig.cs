// Builds the few objects of the game's scene that the rule tests reach, without starting the game:
// Main runs its Init but is then disabled, so its Start (the intro) never runs; its states sit on
// inactive objects. Saves and settings go to a fresh folder, unless a restart keeps the last one.
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static class Rig
{
    static string dataPath;

    public static void Build(bool restart = false)
    {
        UnityHost.Reset();
        if (!restart)
        {
            if (dataPath != null) Directory.Delete(dataPath, true);
            dataPath = Directory.CreateTempSubdirectory("rules").FullName;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);
        }
        Add<Prefabs>();
        Add<Palettes>();
        Add<Analytics>();
        Add<WPM.WorldMapGlobe>().mainCamera = Add<Camera>();

        var product = ScriptableObject.CreateInstance<WanderlustProductDefinition>();
        product.stories = ScriptableObject.CreateInstance<WanderlustStoriesDefinition>();
        product.storyPacks = ScriptableObject.CreateInstance<WanderlustStorypacksDefinition>();
        Add<InitializerData>(d => d.product = product);
        // What a new run of the program starts with: nothing in the save buffer.
        for (var e = PlayerSaveManager.DeleteAll(); e.MoveNext();) { }

        Add<Main>(m =>
        {
            m.introState = Inactive<IntroState>(m);
            m.endState = Inactive<EndState>(m);
            m.storyChooserState = Inactive<StoryChooserState>(m);
            m.gameState = Inactive<GameState>(m);
            m.gameState.storyLayout.contentManager = Inactive<ContentManager>(m);
            m.gameObject.AddComponent<DeviceScaler>();
        }).enabled = false;
        Add<Player>(Fill);
        Add<Settings>();
    }

    public static T Add<T>(Action<T> setup = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    static T Inactive<T>(Component parent) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    // Gives each unset label, bar and display of a component an object of its own, as the scene does.
    static void Fill(Component c)
    {
        foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (!typeof(Component).IsAssignableFrom(f.FieldType) || f.GetValue(c) as Component) continue;
            var type = f.FieldType == typeof(Graphic) ? typeof(Image) : f.FieldType;
            var part = new GameObject(f.Name).AddComponent(type);
            part.transform.SetParent(c.transform, false);
            if (part is TimeDisplay) Fill(part);
            f.SetValue(c, part);
        }
    }
}

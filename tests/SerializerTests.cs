// Every kind of value the game saves goes through the save file (persistentDataPath/Saves) and comes
// back the same after a restart: the file keeps ints, floats and strings apart by their form alone.
using Ink.Runtime;
using UnityEngine;
using Xunit;

public class SerializerTests
{
    /// <summary>
    /// A fresh rig for each test gives each round trip an empty Saves folder.
    /// </summary>
    public SerializerTests() => Rig.Build();

    // Saves with `all`, forgets what is in memory as a new run of the game would, clears the values
    // with `clear`, then loads the file back with `all`.
    static void RoundTrip(Action<Serializer> all, Action clear)
    {
        // One Serializer both saves and loads; the same Serialize calls write or read depending on
        // whether BeginSave or BeginLoad came last.
        var s = new Serializer();
        s.BeginSave("slot");
        all(s);
        s.EndSave();
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Saves", "slot.json")));

        // The save buffer is static, so emptying it makes the load read the file on disk.
        for (var e = PlayerSaveManager.DeleteAll(); e.MoveNext();) { }
        clear();
        // BeginLoad is an enumerator and is run to its end before any value is read.
        for (var e = s.BeginLoad("slot", true); e.MoveNext();) { }
        all(s);
        s.EndLoad();
    }

    /// <summary>
    /// Both values are non-zero, and clearing sets Low, so a load that read nothing would leave Low
    /// instead of High.
    /// </summary>
    enum Gap { Low = 1, High = 5 }

    [Fact]
    public void ScalarsAndVectorsComeBack()
    {
        bool flag = true; int count = -7; float whole = 3f, part = -.25f;
        // "42" must come back as a string rather than a number, and "" must stay empty rather than
        // turn into null.
        string digits = "42", empty = "", text = "Bangkok";
        var element = ContentManager.StoryElementType.Content;
        var gap = Gap.High;
        // A null reference must come back as null.
        InventoryBag noBag = null;
        var when = new DateTime(2018, 6, 2, 0, 45, 0);
        var where = new LatLon(13.75f, 100.5f);
        var offset = new Vector2(1.5f, -2f);
        var position = new Vector3(.1f, .2f, .3f);

        RoundTrip(s =>
        {
            s.Serialize("flag", ref flag); s.Serialize("count", ref count);
            s.Serialize("whole", ref whole); s.Serialize("part", ref part);
            s.Serialize("digits", ref digits); s.Serialize("empty", ref empty); s.Serialize("text", ref text);
            s.Serialize("element", ref element); s.Serialize("when", ref when); s.Serialize("where", ref where);
            s.Serialize("offset", ref offset); s.Serialize("position", ref position);
            s.Serialize("gap", ref gap); s.Serialize("noBag", ref noBag);
        }, () =>
        {
            // Every value is set to something other than what was saved, so a value the load
            // skipped fails its assertion.
            flag = false; count = 0; whole = part = 0f; digits = empty = text = null;
            element = default; when = default; where = default; offset = default; position = default; gap = Gap.Low;
        });

        Assert.True(flag);
        Assert.Equal(-7, count);
        Assert.Equal(3f, whole);
        Assert.Equal(-.25f, part);
        Assert.Equal(new[] { "42", "", "Bangkok" }, new[] { digits, empty, text });
        Assert.Equal(ContentManager.StoryElementType.Content, element);
        Assert.Equal((Gap.High, null), (gap, noBag));
        Assert.Equal(new DateTime(2018, 6, 2, 0, 45, 0), when);
        Assert.Equal(new LatLon(13.75f, 100.5f), where);
        Assert.Equal(new Vector2(1.5f, -2f), offset);
        Assert.Equal(new Vector3(.1f, .2f, .3f), position);
    }

    [Fact]
    public void ListsAndDictionariesComeBack()
    {
        var lines = new List<string> { "first", "second" };
        var stamps = new StringList { "bangkok", "ayutthaya" };
        var goals = new Dictionary<string, string> { ["visa"] = "Get a visa" };
        var counts = new Dictionary<string, int> { ["market"] = 2 };
        var marks = new GameState.Stringintdict { ["temple"] = 5 };
        var places = new GameState.StringLocDict { ["@hotel"] = new LatLon(14.5f, 100.25f) };
        // Each StateEvent field has its own non-zero value, so a swapped or missing field shows.
        var events = new Dictionary<string, StateEvent> { ["meal"] = new StateEvent { id = "meal", money = -12.5f, time = 1.5f, stress = 10f, energy = -5f } };
        var categories = new List<InventoryCategory> { new InventoryCategory { id = "clothes", name = "Clothes" } };
        // All three flags are true, so flags that fell back to false would fail the check.
        var items = new List<InventoryItem> { new InventoryItem { id = "hat", name = "Sun hat", categoryId = "clothes", onAcquired = "got_hat",
            price = 5, size = 2, timeRequired = 10, required = true, extraDescription = true, inactive = true } };
        // The camera parameters are a ScriptableObject nested inside the key, so the round trip
        // must rebuild an object, not just copy a value.
        var camera = ScriptableObject.CreateInstance<NewGlobeCameraParams>();
        camera.latlon = new LatLon(14f, 100f); camera.dist = 2.5f; camera.rot = new Vector3(10f, 0f, 0f); camera.transl = new Vector3(0f, .5f, 0f); camera.vertDistMult = 1.5f;
        var keys = new List<CameraKey> { new CameraKey { t = .5f, loc = "@hotel", camparams = camera } };

        RoundTrip(s =>
        {
            s.Serialize("lines", ref lines); s.Serialize("stamps", ref stamps); s.Serialize("goals", ref goals);
            s.Serialize("counts", ref counts); s.Serialize("marks", ref marks); s.Serialize("places", ref places);
            s.Serialize("events", ref events); s.Serialize("categories", ref categories); s.Serialize("items", ref items);
            s.Serialize("keys", ref keys);
        }, () =>
        {
            lines = new List<string>(); stamps = new StringList(); goals = new Dictionary<string, string>();
            counts = new Dictionary<string, int>(); marks = new GameState.Stringintdict(); places = new GameState.StringLocDict();
            events = new Dictionary<string, StateEvent>(); categories = new List<InventoryCategory>(); items = new List<InventoryItem>();
            // keys is cleared to null rather than to an empty list, so the load must build the
            // list itself.
            keys = null;
        });

        Assert.Equal(new[] { "first", "second" }, lines);
        Assert.Equal(new[] { "bangkok", "ayutthaya" }, stamps.ToArray());
        Assert.Equal("Get a visa", goals["visa"]);
        Assert.Equal(2, counts["market"]);
        Assert.Equal(5, marks["temple"]);
        Assert.Equal(new LatLon(14.5f, 100.25f), places["@hotel"]);
        var meal = events["meal"];
        Assert.Equal(("meal", -12.5f, 1.5f, 10f, -5f), (meal.id, meal.money, meal.time, meal.stress, meal.energy));
        Assert.Equal(("clothes", "Clothes"), (categories[0].id, categories[0].name));
        var hat = Assert.Single(items);
        Assert.Equal(("hat", "Sun hat", "clothes", "got_hat", 5, 2, 10), (hat.id, hat.name, hat.categoryId, hat.onAcquired, hat.price, hat.size, hat.timeRequired));
        Assert.True(hat.required && hat.extraDescription && hat.inactive);
        var key = Assert.Single(keys);
        Assert.Equal((.5f, "@hotel"), (key.t, key.loc));
        Assert.Equal((new Vector2(14f, 100f), 2.5f, new Vector3(10f, 0f, 0f), new Vector3(0f, .5f, 0f), 1.5f),
            (key.camparams.latlon, key.camparams.dist, key.camparams.rot, key.camparams.transl, key.camparams.vertDistMult));
    }

    [Fact]
    public void StoryRouteAndTweenComeBackFromTheGame()
    {
        var game = Main.Instance.gameState;
        // The story is read from the rules.json copied next to the test assembly.
        game.story = new Story(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "rules.json")));
        var route = new PathDesc(new LineSettings(), new[] { new LatLon(13.75f, 100.5f), new LatLon(14.35f, 100.57f) });
        // The route is stored in game.Paths, where the load finds the instance that the Same
        // assertion compares.
        game.Paths["train"] = route;
        // These values differ from the story's own, and the load does not bring them back.
        var saved = new GameState.InkVariables { ["city"] = "Ayutthaya", ["tips"] = 3 };
        var path = route;
        var tween = new FloatTween();
        tween.Tween(0f, 1f, 10f);
        // A 10-second tween looped 4 seconds in stands at 0.4 of its range.
        tween.Loop(4f);
        var done = new FloatTween(0f, 1f, 1f);
        // A 1-second tween looped 2 seconds is past its end and holds 1.
        done.Loop(2f);

        RoundTrip(s =>
        {
            s.Serialize("vars", ref saved); s.Serialize("path", ref path);
            // The linear curve keeps value equal to elapsed fraction, so the restored 0.4 can be
            // checked directly.
            s.Serialize("tween", ref tween, AnimationCurve.Linear(0f, 0f, 1f, 1f));
            s.Serialize("done", ref done, null);
        }, () =>
        {
            saved = new GameState.InkVariables(); path = null; tween = new FloatTween(); done = new FloatTween();
        });

        // Variable names are kept; their values are the story's own (its state is saved apart).
        Assert.Equal(new[] { "city", "tips" }, saved.Keys.OrderBy(k => k));
        Assert.Equal("Bangkok", saved["city"]);
        // The load returns the route instance from game.Paths, not a copy.
        Assert.Same(route, path);
        Assert.True(tween.tweening);
        Assert.Equal(.4f, tween.currentValue, 3);
        // One more second takes it from 4 to 5 of 10 seconds, so the restored tween kept its
        // elapsed time as well as its range.
        Assert.Equal(.5f, tween.Loop(1f), 3);
        Assert.Equal(1f, done.currentValue);
    }

    // Delayed audio parameters are saved with commas between their fields, under any culture.
    [Fact]
    public void AudioParamsComeBackUnderADecimalComma()
    {
        var audio = new Dictionary<string, Dictionary<string, Main.Audio.DelayedParamData>>
            { ["event:/music"] = new() { ["intensity"] = new Main.Audio.DelayedParamData { paramValue = .5f } } };
        // Both saving and loading run under de-DE, where a decimal comma could clash with the
        // commas that separate fields.
        ParsingTests.UnderADecimalComma(() => RoundTrip(s => s.Serialize("audio", ref audio), () => audio = new()));

        Assert.Equal(.5f, audio["event:/music"]["intensity"].paramValue);
    }
}

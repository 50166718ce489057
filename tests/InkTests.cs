// The ink functions the game binds, called from a small compiled story (data/rules.ink, compiled with
// inkjs' compiler to data/rules.json), and GameState's command fallback that calls them by name.
using Ink.Runtime;
using Xunit;

public class InkTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own freshly loaded
    /// story.
    /// </summary>
    readonly Story story = new Story(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "rules.json")));

    public InkTests()
    {
        Rig.Build();
        // The functions are bound in the constructor, so they are in place before a test first
        // calls Continue.
        Player.Instance.BindInkFunctions(story);
    }

    /// <summary>
    /// Returned by ref, so the test reads and writes the field that Player.Instance holds, not a
    /// copy.
    /// </summary>
    static ref PlayerState State => ref Player.Instance.playerState;

    [Fact]
    public void InkCallsChangeTheTravellerAndReadItBack()
    {
        // The torch goes in before the first Continue, so the story's packed check finds it.
        State.inventoryList.Add(new InventoryItem { id = "torch" });
        var line = story.Continue();

        Assert.Equal(12f, State.Money);
        Assert.Equal(80f, State.Stress);
        Assert.Equal("At 12:45 a.m. on Tue, Jun 2 I have €\u200A12 and feel annoyed.", line.Trim());
        Assert.Equal("Torch packed: true, kite packed: false.", story.Continue().Trim());
    }

    [Fact]
    public void CommandsFallBackToBoundAndInkFunctionsByName()
    {
        var game = Main.Instance.gameState;
        game.story = story;
        // A doubled quote inside the quoted goal text stands for one quote, giving Get a "visa".
        foreach (var command in new[] { "addMoney 2.5", "setTime 9 5", "addGoal \"visa\" \"Get a \"\"visa\"\"\"", "tip 3", "tip 4" })
            for (var run = game.ParseAndRunCommand(command); run.MoveNext();) { }

        Assert.Equal(2.5f, State.Money);
        Assert.Equal("9:05 AM", State.GetTimeString());
        Assert.Equal("► Get a \"visa\"\n", State.GetGoalsString());
        // The two tip commands add up: 3 + 4 gives 7.
        Assert.Equal(7, story.variablesState["tips"]);
    }
}

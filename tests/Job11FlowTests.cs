// Job 11, story flow commands in the sample story: a special button diverts and goes away, `divert`
// returns to the hub, `set` counts a visit, `open` shows the notebook panel whose DivertButton sets a
// variable and closes it, and `wait 0.5 \->hub` diverts after its wait; `story load=` goes on to another story.
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job11FlowTests
{
    [Fact]
    public void FlowCommandsDivertOpenAndSet()
    {
        Play.Fresh("job11");
        Host.Click("New game");
        Host.Settle();
        Host.Click("Continue");
        Host.Settle();
        Assert.True(Host.Click("Ask the guesthouse owner"));
        Host.Settle(1.5f);
        Assert.True(Host.Click("Zoom out"));
        Host.Settle(1.5f);
        var screen = Host.Screen();
        Assert.Contains("From high above", screen);
        Assert.DoesNotContain("Zoom out", screen);

        Assert.True(Host.Click("Thank her"));
        Host.Settle(1.5f);
        Assert.Contains("You fold the map and thank her.\n€\u200A500 in your pocket at 7:45 a.m.\n", Host.Screen());

        Assert.True(Host.Click("Wander through the market"));
        Host.Settle(1.5f);
        Assert.True(Host.Click("Buy mango sticky rice"));
        Host.Settle(1.5f);
        Assert.True(Host.Click("Chevron"));
        Host.Settle(1.5f);
        Assert.Contains("Notebook\n", Host.Screen());
        Assert.True(Host.Click("Close the notebook"));
        Assert.True(Host.Click("Chevron"));
        Host.Settle(1.5f);
        screen = Host.Screen();
        Assert.DoesNotContain("Notebook\n", screen);
        Assert.Contains("] Buy a bus ticket north", screen);
        var story = Main.Instance.gameState.story;
        Assert.Equal("market", story.variablesState["notebookPage"]);
        Assert.Equal(1, story.state.VisitCountAtPathString("heard_tip"));
    }

    [Fact]
    public void StoryLoadGoesOnToTheNamedStory()
    {
        Play.Fresh("job11");
        Host.Click("New game");
        Host.Settle();
        Host.Click("Continue");
        Host.Settle(1.5f);
        // As the ink function cmd() runs a command.
        var game = Main.Instance.gameState;
        game.StartCoroutine(game.ParseAndRunCommand("story load=sample_second"));
        Host.Settle();
        Assert.True(Host.Click("Continue"));
        Host.Settle();
        Assert.Contains("Chiang Mai, Wed, Jun 3\nRested\nThe night train left you in the cool hills of the north.\nThis is chapter 1 of your journey.", Host.Screen());
    }
}

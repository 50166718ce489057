// Job 3, read and choose: the sample story's markup reads as plain lines, its choices come up as
// buttons that go on when clicked, and `>>> wait for click` holds the story behind the chevron.
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job03ReadTests
{
    [Fact]
    public void MarkupReadsAsLinesAndTheChevronHoldsTheStory()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("job03").FullName);
        UnityHost.Reset();
        Scene.Build();
        Host.Settle();
        Host.Click("New game");
        Host.Settle();
        Host.Click("Continue");
        Host.Settle();
        var screen = Host.Screen();
        // HEADER:, the line's ^"…" margin, $AT$ and $VBREAK$, SMALL:
        Assert.Contains("Bangkok, early morning\nCurious\nThe city is already awake", screen);
        Assert.Contains("reads \"tickets@bangkok\". Somewhere a radio plays.\nIt is the first day of your trip.\n", screen);

        Assert.True(Host.Click("Wander through the market"));
        Host.Settle(1.5f);
        // STYLE quote:, $LINEBREAK$, $EMPTY$ (no line), MARGIN:
        Assert.Contains("\"Sawasdee kha! Mango, very sweet!\"\nThe stalls smell of lime and smoke.\nA monk walks past with his bowl.\nHungry\n", Host.Screen());

        Assert.True(Host.Click("Buy mango sticky rice"));
        Host.Settle(1.5f);
        screen = Host.Screen();
        Assert.Contains("You point at the mangoes", screen);
        Assert.DoesNotContain("She hands you", screen);
        Assert.DoesNotContain("Buy mango sticky rice", screen);

        Assert.True(Host.Click("Chevron"));
        Host.Settle(1.5f);
        Assert.Contains("She hands you a warm parcel of rice and mango.", Host.Screen());
    }
}

// Job 4, costs and the traveller's state: a choice shows its cost badges (while Settings.showCosts),
// its costs change the clock and the traveller at once or when their `>>> !event` comes, and a change
// of mood is told in the story; the clock shows the time or the part of the day.
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job04CostsTests
{
    [Fact]
    public void CostsShowAndApplyAtOnceOrAtTheirEvent()
    {
        Play.Fresh("job04");
        Host.Click("New game");
        Host.Settle();
        Host.Click("Continue");
        Host.Settle();
        var screen = Host.Screen();
        Assert.Contains("] Buy a bus ticket north €\u200A120 +1 hrs\n", screen);
        Assert.Contains("€\u200A500 in your pocket at 7:30 a.m.", screen);

        Settings.Instance.showCosts = false;
        Assert.True(Host.Click("Wander through the market"));
        Host.Settle(1.5f);
        screen = Host.Screen();
        Assert.Contains("] Just look around\n", screen);
        Assert.Contains("Cheerful\n8:30 AM\n", screen);

        // hiddenstress=25!browse waits for `>>> !browse`, after the notebook and the chevron.
        Assert.True(Host.Click("Just look around"));
        Host.Settle(1.5f);
        Assert.Contains("Cheerful\n8:40 AM\n", Host.Screen());
        Assert.True(Host.Click("Close the notebook"));
        Assert.True(Host.Click("Chevron"));
        Host.Settle(1.5f);
        screen = Host.Screen();
        Assert.Contains("(Cheerful → Energetic)", screen);
        Assert.Contains("Energetic\n8:40 AM\n", screen);

        // Without the exact time, the clock names the part of the day from the story's schedule.
        try
        {
            for (var run = Main.Instance.gameState.ParseAndRunCommand("ui \"time-schedule=5:Dawn,9:Morning\" exacttime=0"); run.MoveNext();) { }
            Assert.Contains("Energetic\nDawn\n", Host.Screen());
        }
        finally
        {
            TimeDisplay.showExactTime = true;
        }
    }
}

// The traveller's state: money, stress and energy kept in range, costs deferred until their event,
// and the clock and calendar as time passes.
using Xunit;

public class PlayerStateTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each one starts from a fresh rig and data
    /// folder.
    /// </summary>
    public PlayerStateTests() => Rig.Build();

    /// <summary>
    /// Returns the field by reference, so State.Money -= 25 writes into Player.Instance.playerState
    /// itself.
    /// </summary>
    static ref PlayerState State => ref Player.Instance.playerState;

    [Fact]
    public void MoneyStressAndEnergyStayInRange()
    {
        State.Money = 10f;
        State.Money -= 25f;
        State.Stress += 150f;
        State.Energy -= 150f;

        // Each value is clamped to its range: 10 − 25 gives 0, stress stops at 100 and energy at
        // 0.
        Assert.Equal(0f, State.Money);
        Assert.Equal(100f, State.Stress);
        Assert.Equal(0f, State.Energy);
        Assert.Equal("Hopeless", Player.Instance.MoodText.text);
    }

    [Fact]
    public void DeferredCostsWaitForTheirEventAndApplyOnce()
    {
        State.Money = 50f;
        State.SetTime(8, 0);
        State.AddStateEvent("meal", StateEventType.ChangeMoney, -12f);
        // Both money costs share the id meal, so together they take 15.
        State.AddStateEvent("meal", StateEventType.ChangeMoney, -3f);
        State.AddStateEvent("meal", StateEventType.ChangeTime, 1.5f);
        State.AddStateEvent("meal", StateEventType.ChangeStress, 10f);
        Assert.Equal(50f, State.Money);

        // Runs !meal twice; the second run must change nothing.
        for (int i = 0; i < 2; i++)
            for (var run = Main.Instance.gameState.ParseAndRunCommand("!meal"); run.MoveNext();) { }

        // 50 − 12 − 3 = 35 and 8 + 1.5 = 9.5, applied only once.
        Assert.Equal(35f, State.Money);
        Assert.Equal(9.5f, State.GetTimeFloat());
        Assert.Equal(10f, State.Stress);
    }

    [Fact]
    public void TimePastMidnightTurnsTheDate()
    {
        State.SetTime(23, 15);
        // 23:15 plus 1.5 hours is 0:45 on the next day, so Monday 1 June becomes Tuesday 2 June.
        State.AddTime(1.5f);

        Assert.Equal("12:45 a.m.", State.GetTimeString(true));
        Assert.Equal("Tue, Jun 2", State.GetDateString());
    }

    [Fact]
    public void AdvancingToAnEarlierHourGoesToTheNextDay()
    {
        State.SetDate(30, 6, 7);
        State.SetTime(20, 0);
        // 6:00 is earlier than 20:00, so the clock moves to 6:00 of the next day, 1 July.
        State.AdvanceToTime(6, 0);
        Assert.Equal("Mon, Jul 1", State.GetDateString());

        // 9:30 is later than 6:00, so the date stays the same.
        State.AdvanceToTime(9.5f);
        Assert.Equal("Mon, Jul 1", State.GetDateString());
        Assert.Equal("9:30 AM", State.GetTimeString());
    }

    [Fact]
    public void AddingDaysCarriesMonthYearAndWeekday()
    {
        State.SetDate(30, 12, 7);
        State.AddDays(3);

        // 30 December plus 3 days is 2 January, and the year moves on to 2019.
        Assert.Equal("Wed, Jan 2", State.GetDateString());
        Assert.Equal(2019, State.GetDateTime().Year);
    }

    [Fact]
    public void CountsToADateOrAnHourWrapAround()
    {
        // A new traveller starts on Monday 1 June at 8:00.
        Assert.Equal("Mon, Jun 1 8:00 AM", State.GetDateString() + " " + State.GetTimeString());
        // 31 May is already past on 1 June, so the count runs to next year: 364 days.
        Assert.Equal(364, State.GetDaysTo(31, 5));
        Assert.Equal(1, State.GetDaysFrom(31, 5));
        // 6:00 is before 8:00, so the count wraps through midnight: 16 + 6 = 22 hours.
        Assert.Equal(22f, State.GetHoursTo(6, 0));
    }
}

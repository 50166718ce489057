// Travel (JOBS 6): the sample story's bus trip north. The marker moves along the route, the clock runs,
// travel texts and the trip's choices come in, a dozing choice waits for the next travel text (and is
// chosen though a travel text clears the choices within its fade), the trip saves itself, and at the end
// the movement functions have run and the story arrives.
// Then the rules of the trip's events: each fires once, when the marker crosses its mark.
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job06TravelTests
{
	/// New game on the sample story, past its title page.
	internal static void StartSample()
	{
		Play.Fresh("jobs");
		Assert.True(Host.Click("New game"));
		Host.Settle(1f);
		Assert.True(Host.Click("Continue"));
		Host.Settle();
	}

	static PathMovement Depart()
	{
		StartSample();
		Assert.True(Host.Click("Buy a bus ticket north"));
		Host.Settle();
		Assert.True(Host.Click("Done packing"));
		var game = Main.Instance.gameState;
		Assert.True(RunUntil(() => game.GetComponent<PathMovement>() != null));
		return game.GetComponent<PathMovement>();
	}

	static DateTime Clock() => Player.Instance.playerState.GetDateTime();

	static bool RunUntil(Func<bool> done, float seconds = 30f)
	{
		for (float t = 0; t < seconds && !done(); t += .25f)
			UnityHost.Run(.25f);
		return done();
	}

	[Fact]
	public void TripMovesOnTellsTextsWaitsForOneAndArrives()
	{
		var trip = Depart();
		var game = Main.Instance.gameState;
		var left = Clock();
		Assert.Equal(true, game.story.variablesState["travelling"]);

		Assert.True(RunUntil(() => Host.Texts().Contains("Rice fields slide past the window.")));
		Assert.True(RunUntil(() => Host.Screen().Contains("] Doze off")));
		Assert.InRange(trip.CurrentPos, .3f, .9f);
		Assert.Equal(trip.path.GetPositionOnPath(trip.CurrentPos), (Vector2)game.playerLocation);
		Assert.True(Clock() > left);
		var saves = Path.Combine(Application.persistentDataPath, "Saves");
		Assert.Contains(Directory.GetFiles(saves), f => File.ReadAllText(f).Contains("PathMovement"));

		Assert.True(Host.Click("Doze off"));
		Assert.True(RunUntil(() => Host.Texts().Contains("You doze off against the window.")));
		Assert.DoesNotContain("You wake up", Host.Screen());
		Assert.True(RunUntil(() => Host.Texts().Contains("You wake up as the bus brakes for a village market.")));
		var texts = Host.Texts();
		Assert.True(texts.IndexOf("You wake up as the bus brakes for a village market.") > texts.IndexOf("You doze off against the window.") + 1);

		Assert.True(RunUntil(() => Host.Texts().Contains("The bus drops you at the edge of the old city.")));
		Assert.Single(Host.Texts(), t => t.StartsWith("The fields give way")); // the wait kept the travel texts' visits
		Assert.False(trip);
		Assert.Equal(false, game.story.variablesState["travelling"]);
		Assert.Equal(left + new TimeSpan(1, 50, 0), Clock());
	}

	[Fact]
	public void AChoiceClickedAsATravelTextArrivesIsStillChosen()
	{
		Depart();
		Assert.True(RunUntil(() => Host.Screen().Contains("] Doze off")));
		Assert.True(Host.Click("Doze off"));
		Main.Instance.gameState.CreateContentView("A travel text within the choice's fade.");
		Assert.True(RunUntil(() => Host.Texts().Contains("You doze off against the window.")));
	}

	[Fact]
	public void TripEventsFireOnceWhenTheMarkerCrossesTheirMarks()
	{
		var trip = Depart();
		var fired = new List<string>();
		var palace = new Vector2(14.2317f, 100.5792f);
		trip.RegisterToEvent(new MovementEventData(MovementEventType.CloserThan, palace, 5000f, () => fired.Add("near palace")));
		trip.RegisterToEvent(new MovementEventData(MovementEventType.FurtherThan, palace, 5000f, () => fired.Add("past palace")));
		trip.RegisterToEvent(new MovementEventData(MovementEventType.FurtherThan, new Vector2(13.7563f, 100.5018f), 10000f, () => fired.Add("left Bangkok")));
		trip.RegisterToEvent(new MovementEventData(MovementEventType.MovedPast, Vector2.zero, .25f, () => fired.Add("a quarter")));

		Assert.True(RunUntil(() => !trip));
		Assert.Equal(new[] { "left Bangkok", "a quarter", "near palace", "past palace" }, fired);
	}

	[Fact]
	public void TimeSpentWhileTheCameraIsLockedCountsOnce()
	{
		var trip = Depart();
		UnityHost.Run(1f);
		trip.lockCamera = true;
		Player.Instance.playerState.AddTime(1, 0);
		var clock = Clock();
		UnityHost.Run(1f);
		trip.lockCamera = false;
		UnityHost.Step();
		Assert.InRange(Clock(), clock, clock.AddMinutes(10));
	}
}

// Settings and pause (JOBS 13): the in-game settings button pauses the game and opens the pause
// screen; an option turned off there is saved in settings.json and holds for the next choices, and
// Resume goes on with the game; Restore defaults brings the option back and saves that too.
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job13SettingsTests
{
	[Fact]
	public void PauseOptionsAndResume()
	{
		var data = Directory.CreateTempSubdirectory("job13").FullName;
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", data);
		UnityHost.Reset();
		Scene.Build();
		for (var e = PlayerSaveManager.DeleteAll(); e.MoveNext();) { } // a fresh run: an empty save buffer
		Host.Settle();
		foreach (var button in new[] { "New game", "Continue", "Settings" })
		{
			Assert.True(Host.Click(button), button);
			Host.Settle(1);
		}
		Assert.True(Main.Instance.paused);
		Assert.Equal(0f, Time.timeScale);
		Assert.Contains("A Morning in Bangkok\nby the traveller\n", Host.Screen());

		foreach (var button in new[] { "Options", "Costs off", "Back", "Resume" })
		{
			Assert.True(Host.Click(button), button);
			Host.Settle(1);
		}
		Assert.False(Main.Instance.paused);
		var saved = Path.Combine(data, "Saves", "settings.json");
		Assert.Contains("\"_showCosts\",\n      \"value\": \"0\"", File.ReadAllText(saved));

		Assert.True(Host.Click("Wander through the market"));
		Host.Settle();
		Assert.Contains("] Buy mango sticky rice\n", Host.Screen());

		foreach (var button in new[] { "Settings", "Options", "Restore defaults" })
		{
			Assert.True(Host.Click(button), button);
			Host.Settle(1);
		}
		Assert.Contains("] Costs off\n", Host.Screen());
		Assert.Contains("\"_showCosts\",\n      \"value\": \"1\"", File.ReadAllText(saved));
	}

	// The pause key (P) pauses and the pause screen covers the story, whose choices no click reaches; an
	// option slider selected by a click steps with the arrow keys, and its value reaches its bus and settings.json.
	[Fact]
	public void PauseKeyCoversTheStoryAndASliderStepsByArrowKey()
	{
		Job06TravelTests.StartSample();
		Host.Press(KeyCode.P);
		Host.Settle(1);
		Assert.True(Main.Instance.paused);
		Assert.DoesNotContain("Wander through the market", Host.Screen());

		Assert.True(Host.Click("Options"));
		Host.Settle(1);
		Assert.True(Host.Click("Music volume"));
		Host.Press(KeyCode.LeftArrow);
		Host.Settle(1);
		Assert.Contains("] Music volume: 0.9\n", Host.Screen());
		FMODUnity.RuntimeManager.GetBus("bus:/Master/Music").getVolume(out var volume);
		Assert.Equal(.9f, volume);
		Assert.Contains("\"_musicVolume\",\n      \"value\": \".9\"", File.ReadAllText(Path.Combine(Application.persistentDataPath, "Saves", "settings.json")));
	}

	// Text speed sets how fast a story line types in (0 the fastest: whole in the frame it starts; 1 the slowest:
	// a 34-character line takes near two seconds of game time), and Skip (F) after a choice shows the typing line whole.
	[Fact]
	public void TextSpeedSetsHowLongALineTypesAndSkipFinishesIt()
	{
		Job06TravelTests.StartSample();
		Settings.Instance.textSpeed = 0;
		Assert.True(Host.Click("Wander through the market"));
		Assert.Equal(0f, TypingTime("The market"));
		Settings.Instance.textSpeed = 1;
		Assert.InRange(TypingTime("\"Sawasdee kha! Mango, very sweet!\""), 1.5f, 2.5f);

		var line = "The stalls smell of lime and smoke.\nA monk walks past with his bowl.";
		Job12SaveTests.StepUntil("The stalls");
		Assert.DoesNotContain(line, Host.Texts());
		Host.Press(KeyCode.F);
		Assert.Contains(line, Host.Texts());
	}

	// Game time from the frame a line's first characters show to the frame it shows whole.
	static float TypingTime(string line)
	{
		for (int i = 0; i < 900 && !Host.Texts().Any(line.StartsWith); i++)
			UnityHost.Step();
		var start = Time.time;
		Job12SaveTests.StepUntil(line);
		return Time.time - start;
	}
}

// Save and continue (JOBS 12): a trip autosaves at its travel texts; the game is left mid-trip and
// started again on the same folder, where Continue brings back the text, the packed bag and the trip,
// which runs on to its end; there SAVE-AND-COPY leaves a copy of the save beside it. Continue at a map
// step brings back its path labels and the map choice on them.
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job12SaveTests
{
	[Fact]
	public void ContinueMidTripRestoresTheStoryAndTheTripRunsOn()
	{
		var data = Directory.CreateTempSubdirectory("job12").FullName;
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", data);
		UnityHost.Reset();
		Scene.Build();
		for (var e = PlayerSaveManager.DeleteAll(); e.MoveNext();) { } // a fresh run: an empty save buffer
		Host.Settle();
		foreach (var button in new[] { "New game", "Continue", "Buy a bus ticket north", "Camera", "Done packing" })
		{
			Assert.True(Host.Click(button), button);
			Host.Settle(button == "Done packing" ? 0 : 1);
		}
		StepUntil("Rice fields slide past the window.");
		Assert.DoesNotContain("The bus drops you", Host.Screen());

		// Quit mid-trip and start again.
		UnityHost.Reset();
		Scene.Build();
		Host.Settle();
		Assert.True(Host.Click("Continue A Morning in Bangkok"));
		StepUntil("Rice fields");
		var screen = Host.Screen();
		Assert.Contains("You pack the camera.\nThe bus rattles out of the city and heads north.\nRice fields slide past the window.", screen);
		Assert.Contains("camera", Player.Instance.playerState.backpackList);
		Assert.NotNull(Main.Instance.gameState.GetComponent<PathMovement>());

		StepUntil("The bus drops you at the edge of the old city.");
		Host.Settle(1);
		Assert.True(Host.Click("Chevron"));
		Host.Settle(1);
		Assert.True(File.Exists(Path.Combine(data, "Saves", "sample-finished0.json")));
	}

	[Fact]
	public void ContinueAtAMapStepRestoresItsLabelsAndTheMapChoiceOnThem()
	{
		Play.Fresh("job12map");
		foreach (var button in new[] { "New game", "Continue", "Ask the guesthouse owner", "Ask about Ayutthaya" })
		{
			Assert.True(Host.Click(button), button);
			Host.Settle(1);
		}

		// Quit at the map step and start again.
		UnityHost.Reset();
		Scene.Build();
		Host.Settle();
		Assert.True(Host.Click("Continue"));
		Host.Settle();
		Assert.Contains("The old capital", Host.Screen());
		Assert.Contains("] Ask about Ayutthaya", Host.Screen());
		Assert.Equal(100, Player.Instance.playerState.maxBackpackSize); // saved before any bag was set
	}

	internal static void StepUntil(string text)
	{
		for (int i = 0; i < 900 && !Host.Screen().Contains(text); i++)
			UnityHost.Step();
		Assert.Contains(text, Host.Screen());
	}
}

// Look and layout (JOBS 9): the market scene of the sample story switches to the travel layout, shows
// the traveller's HUD through its snapshot and colours the scene from the day palette at once.
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Unity")]
public class Job09LookTests
{
	[Fact]
	public void MarketSwitchesLayoutSnapshotAndPalette()
	{
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("job09").FullName);
		UnityHost.Reset();
		Scene.Build();
		Host.Settle(1);
		foreach (var button in new[] { "New game", "Continue", "Wander through the market" })
		{
			Assert.True(Host.Click(button));
			Host.Settle(1);
		}
		var game = Main.Instance.gameState;
		Assert.Equal("travel", game.storyLayout.id);
		Assert.False(game.layouts[0].canvasGroup.gameObject.activeSelf);
		var screen = Host.Screen();
		Assert.Contains("The market", screen);
		Assert.Contains("BANGKOK", screen);

		Assert.Equal("day", Palettes.Instance.currentPalette);
		var background = game.storyLayout.backgroundCanvasGroup.GetComponent<Image>().color;
		Assert.Equal(0.957f, background.r, 3);
		Assert.Equal(0.847f, background.b, 3);
	}
}

// Packing (JOBS 8): the sample story's packing panel; clicking an item packs it and clicking a packed
// item takes it out again, each playing its story divert.
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job08PackingTests
{
	[Fact]
	public void ClickingItemsTakesAndRemovesThemWithTheirDiverts()
	{
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("job08").FullName);
		UnityHost.Reset();
		Scene.Build();
		Host.Settle(1);
		foreach (var button in new[] { "New game", "Continue", "Buy a bus ticket north" })
		{
			Assert.True(Host.Click(button));
			Host.Settle(1);
		}
		var state = Player.Instance.playerState;
		Assert.Equal(new[] { "passport", "shirt" }, state.backpackList.OrderBy(id => id));

		Assert.True(Host.Click("Camera"));
		Host.Settle(1);
		Assert.Contains("You pack the camera.", Host.Screen());
		Assert.Contains("camera", state.backpackList);
		Assert.Equal(5, state.currentBackpackSize);

		Assert.True(Host.Click("Linen shirt"));
		Host.Settle(1);
		Assert.Contains("You take the shirt out again.", Host.Screen());
		Assert.DoesNotContain("shirt", state.backpackList);
		Assert.Equal(3, state.currentBackpackSize);
	}
}

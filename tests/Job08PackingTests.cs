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
		Play.Fresh("job08");
		foreach (var button in new[] { "New game", "Continue", "Buy a bus ticket north" })
		{
			Assert.True(Host.Click(button));
			Host.Settle();
		}
		var state = Player.Instance.playerState;
		Assert.Equal(new[] { "passport", "shirt" }, state.backpackList.OrderBy(id => id));

		Assert.True(Host.Click("Camera"));
		Host.Settle();
		Assert.Contains("You pack the camera.", Host.Screen());
		Assert.Equal(new[] { "camera", "passport", "shirt" }, state.backpackList.OrderBy(id => id));

		Assert.True(Host.Click("Linen shirt"));
		Host.Settle();
		Assert.Contains("You take the shirt out again.", Host.Screen());
		Assert.Equal(new[] { "camera", "passport" }, state.backpackList.OrderBy(id => id));
	}
}

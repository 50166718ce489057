// The end (JOBS 15): the sample story's END-STORY ends a single story of its pack: the end screen,
// then Restart plays the pack's first story again, which now knows it was completed and unlocked the
// next one and loads it; that one's END-GAME ends the whole game and Restart goes back to the title,
// where the stamp the first story unlocked is shown.
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job15EndTests
{
	[Fact]
	public void EndStoryGoesOnToTheNextStoryAndEndGameBackToTheTitle()
	{
		Play.Fresh("job15");
		foreach (var button in new[] { "New game", "Continue", "Buy a bus ticket north", "Done packing", "Chevron", "Chevron" })
		{
			Assert.True(Host.Click(button), button);
			Host.Settle(1);
			if (button == "Done packing")
				UnityHost.Run(20); // the bus trip
		}
		Host.Settle();
		var screen = Host.Screen();
		Assert.Contains("A Morning in Bangkok\nYou reached the old capital.", screen);

		Assert.True(Host.Click("Restart"));
		Host.Settle();
		Assert.Contains("Back in Bangkok\nA letter waits for you at the guesthouse.\nIt is postmarked Chiang Mai.", Host.Screen());

		foreach (var button in new[] { "Open the letter", "Continue", "Stay in the old town", "Chevron" })
		{
			Assert.True(Host.Click(button), button);
			Host.Settle(1);
		}
		Host.Settle();
		Assert.Contains("The Hills of the North\nYour journey ends in the mountains of the north.", Host.Screen());

		Assert.True(Host.Click("Restart"));
		Host.Settle();
		screen = Host.Screen();
		Assert.Contains("Ayutthaya stamp", screen);
		Assert.DoesNotContain("Chiang Mai stamp", screen);
		Assert.Contains("[1] Continue The Hills of the North", screen);
	}

	// END-STORY in the pack's first story ends the whole game, and deletes the save, when the pack
	// completes with its first story: Restart leads back to a title with no journey to continue.
	[Fact]
	public void EndStoryEndsTheWholeGameWhenThePackCompletesWithItsFirstStory()
	{
		Play.Fresh("job15");
		InitializerData.Instance.product.storyPacks.storypackDefinitions[0].completeWithInitialStory = true;
		Host.Settle();
		Assert.True(Host.Click("New game"));
		Host.Settle();
		Assert.True(Host.Click("Continue"));
		Host.Settle();
		Main.Instance.gameState.AdvanceStory("arrive");
		foreach (var button in new[] { "Chevron", "Chevron", "Restart" })
		{
			Assert.True(Host.Click(button), button);
			Host.Settle();
		}
		var screen = Host.Screen();
		Assert.Contains("[1] New game\n[2] Options", screen);
		Assert.DoesNotContain("Continue", screen);
	}
}

// Quit (JOBS 20): Quit on the pause screen ends the host, as Quit on the title menu does.
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job20QuitTests
{
	[Fact]
	public void QuitFromThePauseScreenEndsTheHost()
	{
		Play.Fresh("job20");
		Assert.Contains("] Quit", Host.Screen());
		foreach (var button in new[] { "New game", "Continue", "Settings", "Quit" })
		{
			Assert.True(Host.Click(button), button);
			Host.Settle(1);
		}
		Assert.True(UnityHost.quitRequested);
	}
}

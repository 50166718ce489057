// Quit (JOBS 20): Quit on the pause screen ends the host, as Quit on the title menu does.
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job20QuitTests
{
	[Fact]
	public void QuitFromThePauseScreenEndsTheHost()
	{
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("job20").FullName);
		UnityHost.Reset();
		GlobeCamera.newPresets.Clear(); // presets cached by an earlier test were destroyed by the reset
		Scene.Build();
		for (var e = PlayerSaveManager.DeleteAll(); e.MoveNext();) { } // a fresh run: an empty save buffer
		Host.Settle();
		Assert.Contains("] Quit", Host.Screen());
		foreach (var button in new[] { "New game", "Continue", "Settings", "Quit" })
		{
			Assert.True(Host.Click(button), button);
			Host.Settle(1);
		}
		Assert.True(UnityHost.quitRequested);
	}
}

// The start (JOBS 1-3): the host builds the scene as run/ does, the title menu comes up, New game
// shows the sample story's title page, then its first lines and choices follow; a choice goes on.
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class StartTests
{
	[Fact]
	public void NewGameShowsTheSampleStoryAndAChoiceGoesOn()
	{
		var saves = Directory.CreateTempSubdirectory("start").FullName;
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", saves);
		UnityHost.Reset();
		Scene.Build();
		// A fresh run of the program: nothing left in the save buffer by an earlier test.
		for (var e = PlayerSaveManager.DeleteAll(); e.MoveNext();) { }
		Host.Settle();
		Assert.Contains("[1] New game", Host.Screen());

		Assert.True(Host.Click("New game"));
		Host.Settle();
		Assert.Contains("A Morning\nin Bangkok", Host.Screen());
		Assert.True(Host.Click("Continue"));
		Host.Settle();
		var screen = Host.Screen();
		Assert.Contains("Bangkok, early morning", screen);
		Assert.Contains("It is the first day of your trip.", screen);
		Assert.Contains("] Wander through the market", screen);

		Assert.True(Host.Click("Wander through the market"));
		Host.Settle();
		Assert.Contains("\"Sawasdee kha! Mango, very sweet!\"", Host.Screen());
		Directory.Delete(saves, true);
	}
}

// Audio (JOBS 10): the sample story plays its music and ambience, and on the road switches the sound
// banks from the city's to the travel ones, unloading those the road does not share.
using FMODUnity;
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job10AudioTests
{
	[Fact]
	public void TripSwitchesBanksAndArrivalChangesTheSound()
	{
		Play.Fresh("job10");
		Assert.True(Host.Click("New game"));
		Host.Settle();
		Assert.True(Host.Click("Continue"));
		Host.Settle();
		Assert.Contains("SoundBank_City", RuntimeManager.LoadedBanks);
		Assert.Contains("event:/music/sample_theme,", Playing());

		Assert.True(Host.Click("Buy a bus ticket north"));
		Host.Settle();
		// The trip to Ayutthaya.
		Assert.True(Host.Click("Done packing"));
		UnityHost.Run(30);
		Host.Settle();
		Assert.Contains("Brick towers lean in the afternoon light.", Host.Screen());
		Assert.Contains("SoundBank_Travel", RuntimeManager.LoadedBanks);
		Assert.Contains("SoundBank_Common", RuntimeManager.LoadedBanks);
		Assert.DoesNotContain("SoundBank_City", RuntimeManager.LoadedBanks);
		var playing = Playing();
		Assert.Contains("event:/ambience/ruins,", playing);
		Assert.DoesNotContain("event:/music/", playing);
	}

	// The events playing now, as the game saves them ("path,position,params;...").
	static string Playing()
	{
		var s = new Serializer();
		s.BeginSave("job10");
		Main.Instance.AudioPlayer.Serialize(s);
		s.EndSave();
		return PlayerSaveManager.GetString("job10/fmod/fmod_state");
	}
}

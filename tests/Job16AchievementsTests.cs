// Achievements and analytics (JOBS 16): the second sample story, chosen from the story packs, sets the
// memories and chapter ink variables that the achievements read, and its end sends the stamp and
// finished-story events through the analytics services (stand-ins that write them to the log) and tries
// the story's achievement; the platform services are not signed in, so nothing is unlocked.
using EasyMobile;
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job16AchievementsTests
{
	[Fact]
	public void InkVariablesTryAchievementsAndTheEndSendsEvents()
	{
		var data = Directory.CreateTempSubdirectory("job16").FullName;
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", data);
		Directory.CreateDirectory(Path.Combine(data, "Saves"));
		File.WriteAllText(Path.Combine(data, "Saves", "persistent.json"),
			"{\"keyName\": \"persistent\", \"values\": [{\"key\": \"specialTags\", \"value\": \"#sample-completed\"}]}");
		UnityHost.Reset();
		Scene.Build();
		for (var e = PlayerSaveManager.DeleteAll(); e.MoveNext();) { }
		Host.Settle();
		// The game turns its logs off after the intro; the test reads the services' log lines.
		Debug.unityLogger.logEnabled = true;
		var log = new List<string>();
		Application.LogCallback collect = (text, stack, type) => log.Add(text);
		Application.logMessageReceived += collect;
		try
		{
			foreach (var button in new[] { "New game", "Start", "Continue" })
			{
				Assert.True(Host.Click(button), button);
				Host.Settle();
			}
			Assert.Contains("[achievement] trying to unlock left_bangkok", log);
			Assert.Contains("[achievement] trying to unlock first_story", log);
			Assert.True(Host.Click("Stay in the old town"));
			Host.Settle(1);
			Assert.True(Host.Click("Chevron"));
			Host.Settle();
		}
		finally
		{
			Application.logMessageReceived -= collect;
		}
		Assert.Contains("[Firebase] event received_stamp id=chiangmai", log);
		Assert.Contains("[analytics] finished_story id=sample_second", log);
		Assert.Contains("[Firebase] event finished_story id=sample_second", log);
		Assert.Contains("[achievement] trying to unlock sample_second", log);
		Assert.DoesNotContain(log, l => l.Contains("unlocked achievement"));
	}

	[Fact]
	public void RevokedConsentSendsNoEvents()
	{
		Rig.Build();
		for (int i = 0; i < 60 && !Settings.Instance.SettingsLoaded; i++)
			UnityHost.Step();
		Debug.unityLogger.logEnabled = true;
		var log = new List<string>();
		Application.LogCallback collect = (text, stack, type) => log.Add(text);
		Application.logMessageReceived += collect;
		Settings.Instance.consentGiven_Analytics = ConsentStatus.Revoked;
		Analytics.FinishStory("sample");
		Analytics.UnlockStamp("ayutthaya");
		Settings.Instance.consentGiven_Analytics = ConsentStatus.Granted;
		Analytics.FinishStory("sample_second");
		Application.logMessageReceived -= collect;

		Assert.Equal(new[] { "[Analytics] event sent: finished_story (id=sample_second)" }, log.Where(l => l.StartsWith("[Analytics] event")));
	}
}

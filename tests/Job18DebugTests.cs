// Debug tools (JOBS 18), enabled the way the code allows: the cheats key in settings.json. Z and X
// open the player and ink variable panels (one at a time), S exports the save, 2 doubles the time scale;
// D opens the story's debug menu, whose @debug choices jump to its parts.
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job18DebugTests
{
	static string StartWithDebug()
	{
		var data = Path.Combine(Path.GetTempPath(), "job18-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(data, "Saves"));
		File.WriteAllText(Path.Combine(data, "Saves", "settings.json"),
			"{\"keyName\": \"settings\", \"values\": [{\"key\": \"WANDERLUST-CHEATS-ENABLED\", \"value\": \"1\"}]}");
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", data);
		UnityHost.Reset();
		Scene.Build();
		Host.Settle(1);
		return data;
	}

	[Fact]
	public void HotkeysOpenPanelsExportTheSaveAndScaleTime()
	{
		var data = StartWithDebug();

		Host.Press(KeyCode.Z);
		UnityHost.Step(2);
		Assert.Contains("money = 0", Host.Screen());
		Assert.Contains("[Player]", Host.Screen());
		Host.Press(KeyCode.X);
		UnityHost.Step(2);
		Assert.Contains("[Ink variables]", Host.Screen());
		Assert.DoesNotContain("money = ", Host.Screen());
		// The player panel that X closed is gone: one panel on the viewer.
		Assert.Single(WanderlustDebugParadise.Instance.GetComponentsInChildren<DebugPanel>());

		Host.Press(KeyCode.S);
		Assert.Single(Directory.GetFiles(Path.Combine(data, "Saves"), "Wanderlust_*.json"));
		Host.Press(KeyCode.Alpha2);
		Assert.Equal(2, Time.timeScale);
	}

	[Fact]
	public void TheDebugMenuJumpsToAPartOfTheStory()
	{
		StartWithDebug();
		Assert.True(Host.Click("New game"));
		Host.Settle(1);
		Assert.True(Host.Click("Continue"));
		Host.Settle();
		Host.Press(KeyCode.D);
		Host.Settle();
		Assert.True(Host.Click("1: The market"));
		Host.Settle();
		Assert.Contains("The stalls smell of lime and smoke.", Host.Screen());
	}
}

// How the host tests start the program: a fresh run on the scene run/ builds, with its own data folder
// and an empty save buffer, settled on the title menu.
using UnityEngine;

static class Play
{
	internal static string Fresh(string name)
	{
		var data = Directory.CreateTempSubdirectory(name).FullName;
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", data);
		UnityHost.Reset();
		Scene.Build();
		for (var e = PlayerSaveManager.DeleteAll(); e.MoveNext();) { } // the buffer is static: empty it as a new process would have it
		Host.Settle();
		return data;
	}
}

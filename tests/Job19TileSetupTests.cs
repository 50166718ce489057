// Tile setup tool (JOBS 19): the tool's scene reads the sample story's .ink, replays its map
// commands against the globe (the `ui tiles=` line switches the tile bundle) and finishes.
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job19TileSetupTests
{
	[Fact]
	public void ReplaysTheSampleStoryAgainstTheGlobeToTheEnd()
	{
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "job19-" + Guid.NewGuid().ToString("N")));
		UnityHost.Reset();
		Scene.BuildTileSetup();
		for (int s = 0; s < 600 && !Host.Screen().Contains("Done!"); s += 5)
			UnityHost.Run(5);
		var screen = Host.Screen();
		Assert.Contains("Done!", screen);
		Assert.Contains("Downloading 0 tiles to maptiles/sample", screen);
	}
}

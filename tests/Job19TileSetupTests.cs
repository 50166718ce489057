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
		// Each test gets its own fresh persistent data folder, so nothing left by another run is
		// found.
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "job19-" + Guid.NewGuid().ToString("N")));
		UnityHost.Reset();
		Scene.BuildTileSetup();
		// Polls up to 600 frames, five at a time, and stops at the first screen showing Done!, so
		// a slow run fails on the assertion instead of hanging.
		for (int s = 0; s < 600 && !Host.Screen().Contains("Done!"); s += 5)
			UnityHost.Run(5);
		var screen = Host.Screen();
		Assert.Contains("Done!", screen);
		Assert.Contains("Downloading 0 tiles to maptiles/sample", screen);
	}

	[Fact]
	public void AnOldTilesFolderIsDeletedOnTheAnswerBeforeTheTilesReset()
	{
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "job19-" + Guid.NewGuid().ToString("N")));
		UnityHost.Reset();
		Scene.BuildTileSetup();
		// Creates maptiles/sample under the downloader's destination folder before the tool gets
		// there, so the tool meets an existing folder and asks about it.
		var old = Directory.CreateDirectory(Path.Combine(UnityEngine.Object.FindObjectOfType<TileSetup.TileDownloader>().destinationFolder, "maptiles", "sample"));
		// Steps one frame at a time so the loop stops on the first frame that shows the question.
		for (int s = 0; s < 600 && !Host.Screen().Contains("Delete maptiles/sample directory?"); s += 1)
			UnityHost.Run(1);
		UnityHost.Run(1);
		Assert.Contains("Downloading 0 tiles to maptiles/mybundle", Host.Screen());
		Host.Press(KeyCode.Return);
		for (int s = 0; s < 600 && !Host.Screen().Contains("Done!"); s += 5)
			UnityHost.Run(5);
		Assert.False(old.Exists);
		Assert.Contains("Downloading 0 tiles to maptiles/sample", Host.Screen());
	}

	[Fact]
	public void AParsedInkFileIsClosed()
	{
		var ink = Path.GetTempFileName();
		new TileSetup.InkParser(new TileSetup.InkPreprocessor()).Parse(ink);
		// Opening with FileShare.None throws while the parser still holds the file, so the empty
		// using block is the whole check.
		using (new FileStream(ink, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
	}

	[Fact]
	public void DecimalsReadTheSameUnderACommaCulture()
	{
		ParsingTests.UnderADecimalComma(() =>
		{
			UnityHost.Reset();
			var env = new GameObject("Environment").AddComponent<TileSetup.Environment>();
			env.paths["road"] = new PathDesc(new LineSettings(), new[] { new LatLon(0f, 0f), new LatLon(0f, 10f) });
			env.latLonBase = new TileSetup.LatLonBase(env.paths);
			// The road runs from longitude 0 to 10 on latitude 0, so %0.5 of it lies at y = 5 only
			// when 0.5 is read as one half.
			Assert.Equal(5f, env.latLonBase.GetLatLonFromString("%0.5,road").y, 3);
			Assert.True(TileSetup.CameraModifier.Parse(new List<string> { "time=0.5" }).UpdateAndCheckIfFinished(1f));
			var trip = TileSetup.PathMovement.Parse(new List<string> { "path:road" });
			trip.Execute(env, null, null);
			TileSetup.ChangeMove.Parse(new List<string> { "changemove", "forward:0.5" }).Execute(env, null, null);
			// The expected start is 500 divided by the path length, so forward:0.5 must land 500
			// length units along the road.
			Assert.Equal(500f / trip.path.length, trip.from, 6);
		});
	}
}

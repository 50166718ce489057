// Map (JOBS 5): the sample story's advice scene centres the camera, draws the route and the river,
// puts up labels (one from the story's own text, one with an added line), constrains the map and
// shows the zoom special button; thanking the owner hides them all and the camera takes the preset
// (with the parameters after its name); a label's divert that offers choices leaves the story as it was.
// `changezoom` sets the camera's field of view.
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job05MapTests
{
	[Fact]
	public void AdviceDrawsRouteAndLabelsAndLeavingClearsThem()
	{
		Job06TravelTests.StartSample();
		var game = Main.Instance.gameState;
		var camera = game.worldCamera.GetComponent<GlobeCamera>();

		Assert.True(Host.Click("Ask the guesthouse owner"));
		Host.Settle();
		var screen = Host.Screen();
		Assert.Contains("Ayutthaya\nThe old capital\nWat Phra Si Sanphet", screen);
		Assert.Contains("] Zoom out", screen);
		Assert.Equal(new[] { "route", "river" }, Routes(game));
		Assert.InRange(camera.cur.latlon.x, 13.7563f, 14.3532f); // between the route's ends, framing the map choices (Job07)
		Assert.True(game.map.constraintPositionEnabled);

		Assert.True(Host.Click("Thank her"));
		Host.Settle();
		screen = Host.Screen();
		Assert.DoesNotContain("The old capital", screen);
		Assert.DoesNotContain("Wat Phra", screen);
		Assert.DoesNotContain("Zoom out", screen);
		Assert.Empty(Routes(game));
		Assert.Equal(new Vector2(13.7563f, 100.5018f), camera.cur.latlon);
		Assert.Equal(20f, camera.cur.dist);
		Assert.False(game.map.constraintPositionEnabled);

		// An instant preset takes the camera parameters after its name; a label's divert that offers
		// choices gives no text and leaves the story where it was.
		for (var run = game.ParseAndRunCommand("centermap preset bangkok no-correction"); run.MoveNext();) { }
		Assert.False(camera.cur.allowAutoCorrection);
		var choices = game.story.currentChoices.Select(c => c.text).ToList();
		Assert.Null(game.GetTextFromDivert("advice.options", true));
		Assert.Equal(choices, game.story.currentChoices.Select(c => c.text));

		// The story's `>>> changezoom to:X time:0` sets the map camera's field of view at once.
		for (var run = game.ParseAndRunCommand("changezoom to:0.5 time:0"); run.MoveNext();) { }
		Assert.Equal(14.35f, game.worldCamera.fieldOfView, 3);
	}

	[Fact]
	public void ASlowPresetLeavesThePresetAsLoadedAndARouteKeepsOneMesh()
	{
		Job06TravelTests.StartSample();
		var game = Main.Instance.gameState;
		for (var run = game.ParseAndRunCommand("centermapslow preset ayutthaya 2"); run.MoveNext();) { }
		Assert.False(GlobeCamera.GetPreset("ayutthaya").disableAutoTranslation);

		for (var run = game.ParseAndRunCommand("pathparams duration:2"); run.MoveNext();) { }
		for (var run = game.ParseAndRunCommand("showpath road 13.7563,100.5018 14.3532,100.5689"); run.MoveNext();) { }
		UnityHost.Step();
		var filter = game.map.markersLayer.transform.Find("road").GetComponent<MeshFilter>();
		var mesh = filter.mesh;
		UnityHost.Step();
		Assert.Same(mesh, filter.mesh);
	}

	static IEnumerable<string> Routes(GameState game) =>
		Enumerable.Range(0, game.map.markersLayer.transform.childCount).Select(i => game.map.markersLayer.transform.GetChild(i).name);
}

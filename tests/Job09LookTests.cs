// Look and layout (JOBS 9): the market scene of the sample story switches to the travel layout, shows
// the traveller's HUD through its snapshot, colours the scene from the day palette at once and plays
// the market sign's timeline; a map timeline goes on from its last key's offset, a fade-out asked for
// twice ends on time, and a palette changes while nothing listens.
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Unity")]
public class Job09LookTests
{
	[Fact]
	public void MarketSwitchesLayoutSnapshotAndPalette()
	{
		Play.Fresh("job09");
		Assert.True(Host.Click("New game"));
		Host.Settle();
		Assert.True(Host.Click("Continue"));
		Host.Settle();
		// The easy-anim timeline fades the market sign in over the map and out again.
		Assert.True(Host.Click("Wander through the market"));
		var signSeen = false;
		for (var t = 0f; t < 6 && !signSeen; t += UnityHost.FrameTime, UnityHost.Step())
			signSeen = Host.Texts().Contains("MANGO 60 BAHT");
		Assert.True(signSeen);
		Host.Settle();
		Assert.DoesNotContain("MANGO 60 BAHT", Host.Screen());
		var game = Main.Instance.gameState;
		Assert.Equal("travel", game.storyLayout.id);
		Assert.False(game.layouts[0].canvasGroup.gameObject.activeSelf);
		var screen = Host.Screen();
		Assert.Contains("The market", screen);
		Assert.Contains("BANGKOK", screen);

		Assert.Equal("day", Palettes.Instance.currentPalette);
		var background = game.storyLayout.backgroundCanvasGroup.GetComponent<Image>().color;
		Assert.Equal(0.957f, background.r, 3);
		Assert.Equal(0.847f, background.b, 3);
	}

	[Fact]
	public void AMapTimelineInterpolatesFromTheLastKeysOffset()
	{
		Job06TravelTests.StartSample();
		var sign = new GameObject("sign", typeof(RectTransform));
		sign.transform.SetParent(Main.Instance.gameState.mapUICanvas, false);
		var attacher = sign.AddComponent<MapAttacher>();
		var timeline = ScriptableObject.CreateInstance<EasyTimeline>();
		timeline.target = sign;
		timeline.keys = new EasyActionList();
		foreach (var time in new[] { 0f, 1f })
			timeline.keys.Add(new EasyAction { absTime = time, attachToMap = EasyKeyMode.interpolate, latLonOffset = new Vector2(1f, 0f), loc = "13.7563,100.5018" });
		timeline.Play();
		UnityHost.Run(.5f);
		Assert.Equal(new Vector2(1f, 0f), attacher.latLonOffset);
	}

	[Fact]
	public void APaletteChangesWithNoViewListeningAndASecondFadeOutKeepsTheFirst()
	{
		Play.Fresh("job09fade");
		var fade = FadePanel.Instance;
		fade.Show();
		fade.FadeOut();
		UnityHost.Run(.5f);
		fade.FadeOut();
		UnityHost.Run(.6f);
		Assert.False(fade.IsFading);

		Rig.Build();
		Palettes.Instance.SetCurrentPalette("day", true);
		Assert.Equal("day", Palettes.Instance.currentPalette);
	}
}

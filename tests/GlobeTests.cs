// Rules the game builds on the globe and sound stand-ins: a route's length and positions along it in
// metres on the Earth, and the sound that was playing saved and played again on load.
using UnityEngine;
using Xunit;

public class GlobeTests
{
    [Fact]
    public void RouteMeasuresItsSegmentsOnTheEarth()
    {
        // 1° and then 2° along the equator: 111.195 km and 222.390 km.
        var route = new PathDesc(new LineSettings(), new[] { new LatLon(0f, 0f), new LatLon(0f, 1f), new LatLon(0f, 3f) });
        Assert.Equal(333584.8f, route.length, 0);
        Assert.Equal(111190.7f, new PathDesc(new LineSettings(), new[] { new LatLon(60f, 0f), new LatLon(60f, 2f) }).length, 0);

        Assert.Equal(new Vector2(0f, 1f), route.GetPositionOnPath(1f / 3f));
        Assert.Equal(1.5f, route.GetPositionOnPath(.5f).y, 3);
        Assert.Equal(route.length / 2f, route.GetDistanceOnPath(.5f), 0);
        Assert.Equal(2f / 3f, route.GetFractionOfPath(new Vector2(.01f, 2f)), 2);
    }

    [Fact]
    public void PlayingSoundIsSavedAndPlayedAgainOnLoad()
    {
        Rig.Build();
        var audio = new Main.Audio();
        audio.PlayFModEvent("event:/music/Theme,intensity:0.5");
        audio.PlayFModEvent("event:/ambience/market");
        audio.PlayFModEvent("event:/music/theme,tension:**1");
        UnityHost.Run(2f);
        var played = Save(audio);
        Assert.Matches(@"event:/music/theme,(199\d|200\d),intensity:0\.5,tension:1;", played);
        Assert.Contains("event:/ambience/market,", played);

        var restored = new Main.Audio();
        var s = new Serializer();
        for (var e = s.BeginLoad("audio", false); e.MoveNext();) { }
        restored.Serialize(s);
        s.EndLoad();
        Assert.Equal(played, Save(restored));

        // The value held back for the next stage comes back too.
        restored.PlayFModEvent("event:/music/theme,stage:1");
        Assert.Contains("tension:0", Save(restored));
    }

    // Saves the sound state and returns what was written: playing events with their positions and
    // parameters, then the current music and ambience.
    static string Save(Main.Audio audio)
    {
        var s = new Serializer();
        s.BeginSave("audio");
        audio.Serialize(s);
        s.EndSave();
        return string.Join(" | ", new[] { "fmod_state", "currentlyPlayingMusicEvent", "currentlyPlayingAmbienceEvent" }
            .Select(key => PlayerSaveManager.GetString("audio/fmod/" + key)));
    }
}

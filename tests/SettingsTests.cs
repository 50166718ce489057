// Settings start from their defaults, keep every change in settings.json, and keep the special tags
// (completed packs, unlocks) in persistent.json, which deleting the game's save leaves alone.
using UnityEngine;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// Builds the rig and steps the host up to 60 frames until Settings reports it has loaded, so
    /// each test reads settings only after loading has finished; the assert fails the test if
    /// loading never completes.
    /// </summary>
    static Settings Start(bool restart = false)
    {
        Rig.Build(restart);
        for (int i = 0; i < 60 && !Settings.Instance.SettingsLoaded; i++)
            UnityHost.Step();
        Assert.True(Settings.Instance.SettingsLoaded);
        return Settings.Instance;
    }

    [Fact]
    public void DefaultsFirstThenChangesSurviveARestart()
    {
        var settings = Start();
        Assert.Equal((1f, 1f, .5f, .5f), (settings.sfxVolume, settings.musicVolume, settings.textSpeed, settings.paragraphSpeed));
        Assert.Equal((false, false, true, true), (settings.muteSound, settings.contrast, settings.showCosts, settings.showEmotionalStatesChanges));
        Assert.Equal(EasyMobile.ConsentStatus.Granted, settings.consentGiven_Analytics);

        settings.musicVolume = .3f;
        settings.textSpeed = .8f;
        settings.muteSound = true;
        settings.showCosts = false;
        settings.consentGiven_Analytics = EasyMobile.ConsentStatus.Denied;

        // Rebuilds with restart set and reads the instance again, so these values must come back
        // from what was stored rather than from the earlier object.
        settings = Start(restart: true);
        Assert.Equal((.3f, .8f), (settings.musicVolume, settings.textSpeed));
        Assert.True(settings.muteSound);
        Assert.False(settings.showCosts);
        Assert.Equal(EasyMobile.ConsentStatus.Denied, settings.consentGiven_Analytics);
    }

    [Fact]
    public void SpecialTagsSurviveDeletingTheSave()
    {
        Start().AddSpecialTag("pack-done");
        var s = new Serializer();
        s.BeginSave(InitializerData.Instance.product.defaultSaveName);
        int progress = 40;
        s.Serialize("progress", ref progress);
        s.EndSave();
        var save = Path.Combine(Application.persistentDataPath, "Saves", InitializerData.Instance.product.defaultSaveName + ".json");
        Assert.True(File.Exists(save));

        // DestroySave is an iterator, and draining MoveNext runs all of its steps at once, without
        // waiting for frames.
        for (var e = Main.Instance.DestroySave(); e.MoveNext();) { }

        Assert.False(File.Exists(save));
        Assert.Contains("pack-done", Start(restart: true).specialTags);
    }
}

// Which story packs a player may choose: debug-only packs never in a build, packs locked until a tag,
// packs locked again once completed; the chooser shows once the first pack is done and another is open.
using Xunit;

public class StoryPackTests
{
    [Fact]
    public void PacksOpenAndCloseWithTheirTags()
    {
        Rig.Build();
        var packs = InitializerData.Instance.product.storyPacks.storypackDefinitions;
        packs.Add(Pack("main", "main-done"));
        packs.Add(Pack("once", "once-done", lockAfterCompletion: true));
        packs.Add(Pack("test", "test-done", debugOnly: true));
        packs.Add(Pack("night", "night-done", requireTag: "night-key"));
        var tags = Settings.Instance.specialTags;

        Assert.False(StoryPackChooser.ShouldShowChooser());
        tags.Add("main-done");
        Assert.True(StoryPackChooser.ShouldShowChooser());
        tags.Add("once-done");
        Assert.False(StoryPackChooser.ShouldShowChooser());
        Assert.False(StoryPackChooser.NewStoriesAvailable());
        tags.Add("night-key");
        Assert.True(StoryPackChooser.ShouldShowChooser());
        Assert.True(StoryPackChooser.NewStoriesAvailable());
        tags.Add("night-done");
        Assert.False(StoryPackChooser.NewStoriesAvailable());
    }

    static StorypackDefinition Pack(string id, string completionTag, bool lockAfterCompletion = false, bool debugOnly = false, string requireTag = "") =>
        new StorypackDefinition { id = id, completionTag = completionTag, lockAfterStoryCompletion = lockAfterCompletion, debugOnly = debugOnly, requireTagToUnlock = requireTag };
}

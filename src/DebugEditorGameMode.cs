/// <summary>
/// Debug modes for editor play: off, simulating a build, or playing from the save or the selected
/// story.
/// </summary>
public enum DebugEditorGameMode {
    None,
    SimulateBuild,
    SimulateBuildIgnoringSave,
    SimulateBuildButUseSelectedStoryAsMain,
    ContinueFromSave,
    PlaySelectedStoryIgnoringSave
}

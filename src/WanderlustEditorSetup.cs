/*
 * Editor settings asset. Its static getters return fixed modes, simulate-build and
 * load-from-bundles, without reading any instance fields.
 */
using UnityEngine;

public class WanderlustEditorSetup : ScriptableObject
{
  const string FILE = "Assets/editor-setup.asset";
  public int gameSetupIndex;
  public int gameSetupViewIndex;
  public DebugEditorGameMode editorGameMode = DebugEditorGameMode.PlaySelectedStoryIgnoringSave;
  public EditorTool editorTool;
  public EditorAssetMode editorAssetMode;
  public EditorTileMode editorTileMode;

  public static DebugEditorGameMode GetDebugEditorGameMode()
  {
    return DebugEditorGameMode.SimulateBuild;
  }

  public static EditorTileMode GetEditorTileMode()
  {
    return EditorTileMode.LoadFromBundles;
  }

  static WanderlustEditorSetup currentSetup;
}

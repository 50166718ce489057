/// <summary>
/// Where the editor takes map tiles from; bundles are the only mode.
/// </summary>
public enum EditorTileMode {
    LoadFromBundles
}

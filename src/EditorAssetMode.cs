// Editor-only setting kept by WanderlustEditorSetup; the game reads no value of it.
public enum EditorAssetMode {
}

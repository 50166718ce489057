/// <summary>
/// Marks a load as unloaded, loading or loaded, numbered 0 to 2 in that order.
/// </summary>
public enum AssetBundleStatus {
    unloaded,
    loading,
    loaded
}

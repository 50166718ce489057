// The asset bundle slots of WanderlustAssets, in slot order.
public enum ResourceGroup {
    ArtTitles,
    ArtBackgrounds,
    Maptiles
}

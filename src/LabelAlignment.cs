// Where a MapPathLabel sits: at its own position, or on its map path by fraction or by nearest location.
public enum LabelAlignment {
    Global,
    AlignToPathByFraction,
    AlignToPathByLocation
}

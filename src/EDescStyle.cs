// Look of a map label (DescriptionWidget); ink names it in `style:`.
public enum EDescStyle {
    bubble,
    mappin,
    mappin_endroute
}

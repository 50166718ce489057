/// <summary>
/// The layout property a PlatformModifier's value is for: height or one layout-group padding side.
/// </summary>
public enum PlatformModifierType {
    height,
    layoutGroupPaddingBottom,
    layoutGroupPaddingTop,
    layoutGroupPaddingLeft,
    layoutGroupPaddingRight
}

/// <summary>
/// Kinds of story pack: the main pack or an extra one.
/// </summary>
public enum StorypackType {
    Main,
    Extra
}

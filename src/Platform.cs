/// <summary>
/// Platforms a build can run on; pairs, images and modifiers are chosen by them.
/// </summary>
public enum Platform {
    Win,
    Mac,
    UWP,
    Linux,
    iOS,
    Android,
    tvOS,
    Switch,
    PS4
}

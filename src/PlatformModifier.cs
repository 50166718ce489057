/// <summary>
/// One value for one layout property on one platform.
/// </summary>
[System.Serializable]
public class PlatformModifier {
    public Platform platform;
    public PlatformModifierType modifierType;
    public float value;
}

using UnityEngine;

// An ImageWrapper image that replaces the default one on a platform and layout.
[System.Serializable]
public class PlatformImageReplacement {
    public Platform platform;
    public LayoutType layoutType = LayoutType.HorizontalOrVertical;
    public Sprite sprite;
    public ImageAttribution attribution;
}

// Credit line for a scene image (GameState.GetAttributionString) and whether the attribution shows a background.
[System.Serializable]
public class ImageAttribution {
    public string creator;
    public string title;
    public bool showTitle;
    public string licence;
    public bool showLicense;
    public bool derivative;
    public bool showBackground;
    public bool showBackgroundInVerticalLayout;
}

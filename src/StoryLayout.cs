/*
 * Holds the serializable per-story layout settings: camera field-of-view and offset options,
 * background and content references, choice-group pool names, and a table of content-view prefabs.
 * The FloatTween fields are hidden from the inspector and created per instance, so each layout
 * animates its visibility, backgrounds and fader on its own. GetContentStylePrefab resolves a
 * style id to a prefab from the contentViewPrefabs table.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class StoryLayout {

    public string id;

    public float camFovMultiplier = 1f;

    public RectTransform backgroundLayout0;
    public RectTransform backgroundLayout_ipad;
    public CanvasGroup extraBackgroundForResources;

    public Attribution attribution;
    public bool dontMoveBackground;

    public RectTransform contentParent;
    public MapOverlayHUD mapOverlay;

    public bool divideMapChoicesIntoPages = false;

    public ChoiceGroupContainerView alternativeChoiceGroupContainer;
    public CanvasGroup canvasGroup;
    public CanvasGroup backgroundCanvasGroup, backgroundCanvasGroup_extra_iphone, backgroundFaderCanvasGroup;

    public ContentManager contentManager;

    public Vector2 camCenterOffset;

    public MapCameraVieportScaler mapCameraVieportScaler;

    public ContentView contentViewPrefab;
    public ContentViewPrefabDefinition[] contentViewPrefabs;

    public bool alternativeChoiceGroupContainerIsHorizontal = true;

    public bool fitCameraFovToAspectRatio = true;
    public string choiceGroupPool = "story choice group";
    public string horizontalChoiceGroupPool = "horizontal choice group";
    public GameObject interactivityInfo;

    [HideInInspector]
	public FloatTween visibilityTween = new FloatTween();
    [HideInInspector]
	public FloatTween backgroundTween = new FloatTween();
    [HideInInspector]
	public FloatTween backgroundOffsetTween = new FloatTween();
    [HideInInspector]
	public FloatTween backgroundFaderTween = new FloatTween();
    [HideInInspector]
    public FloatTween resourcesBackgroundTween = new FloatTween();

    [HideInInspector]
    public Material bkg_colorizerMaterial;

    public float headerTopEmptySpace;

    /// <summary>
    /// Matches ids ignoring case by lowercasing both sides, so "Quote" finds an entry with id
    /// "quote". If the ids repeat, the first matching entry wins. If nothing matches, First throws
    /// InvalidOperationException.
    /// </summary>
    public ContentView GetContentStylePrefab(string id) {
        id = id.ToLower();
        return contentViewPrefabs.First(p => p.id.ToLower() == id).prefab;
    }
}

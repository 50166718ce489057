#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;

/// <summary>
/// Specifies a scene image with desktop, tablet, and phone layout options, plus attributions.
/// </summary>
[System.Serializable]
[CreateAssetMenu(fileName = "imgwrapper", menuName = "Wanderlust/Image wrapper", order = 1)]
public class ImageWrapper : ScriptableObject {
	[Header("Image")]
	/// the display image, per se...
	public Sprite sprite;

	public NewPalette palette;
	public NewPalette paletteForVerticalLayout;

	[Header("Platform replacements")]
	/// These get preference over the bare bones stuff.
	public PlatformImageReplacement[] platformImages;


	[Header("Desktop (16:9)")]
	[Range(-3000, 3000)]
	public float backgroundOffsetX;
	public bool useBackgroundForResources;

	[Header("Tablet (4:3)")]
	public bool showFullSizeOnTablet;

	[Range(-3000, 3000)]
	public float customOffsetOnTablet;

	[Header("Phone (9:16)")]
	[Range(-650, 650)]
	public float verticalLayoutXOffset;

	[Range(-1080, 1080)]
	public float verticalLayoutYOffset;

	public bool autoRecolorImage = true;
	[Header("Behaviour")]
	public string[] revertToDefaultForPalettesContaining;

	public NewPalette Palette { get {
			if (!WanderlustPlatform.vertical || paletteForVerticalLayout == null) return palette;
			else return paletteForVerticalLayout;
		} }

	// figures out whether a platform replacement applies to the current platform and layout
	bool IsApplicable(PlatformImageReplacement pi) {
		if (pi.platform != WanderlustPlatform.currentPlatform) return false;
		if (pi.layoutType == LayoutType.HorizontalOrVertical) return true;
		if (pi.layoutType == LayoutType.Horizontal && !WanderlustPlatform.vertical) return true;
		if (pi.layoutType == LayoutType.Vertical && WanderlustPlatform.vertical) return true;
		return false;
	}

	public Sprite Sprite { get {
			if (platformImages != null) foreach (var pi in platformImages) {
					if (IsApplicable(pi)) return pi.sprite;
				}
			return sprite;
		} }

	public ImageAttribution Attribution { get {
			if (platformImages != null) foreach (var pi in platformImages) {
					if (IsApplicable(pi)) return pi.attribution;
				}
			return attribution;
		} }

	[Header("Desktop (Mac and others)")]
	[Range(0, 1)]
	public float imageCenter = 0.66f;
	[Range(.5f, 3f)]
	public float verticalLayoutScale = 1f;

	[Header("Attribution")]
	public ImageAttribution attribution;

	public bool CustomPostprocessAllowed() {
		if (revertToDefaultForPalettesContaining == null) return true;
		for (int i = 0; i < revertToDefaultForPalettesContaining.Length; i++) {
			if (MonoSingleton<Palettes>.Instance.LastPersistentPalette.Contains(revertToDefaultForPalettesContaining[i])) return false;
		}
		return true;
	}

	internal bool ShouldShowAttributionBackground() {
		var a = Attribution;
		if (!WanderlustPlatform.vertical) return a.showBackground;
		return a.showBackground || a.showBackgroundInVerticalLayout;
	}
}

/*
 * Adapts canvas scaling, layout aspect and globe camera framing to the current platform's screen.
 * Refresh picks the settings for the current platform and compares the screen aspect with the
 * aspect of the reference resolution. It then writes the globe camera's FOV multiplier and aspect
 * fraction, each CanvasScaler, the game state's text scale and clamped aspect, and every
 * AspectRatioFitter. Fitters are enabled only long enough to force one layout rebuild, then
 * disabled so the computed size stays.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class DeviceScaler : MonoBehaviour
{
	public DeviceScaleSettingsPair[] scaleSettings;

    /// <summary>
    /// Re-evaluated on every read, so it follows the current platform.
    /// </summary>
    public DeviceScaleSettings currentSettings => Array.Find(scaleSettings, p => p.platform == WanderlustPlatform.currentPlatform).settings;

    GlobeCamera globeCamera;

	public CanvasScaler[] canvasScalers;
    public AspectRatioFitter[] aspectRatioFitters;

    /// <summary>
    /// Replaced by the story layout's value in Refresh whenever one exists.
    /// </summary>
    [HideInInspector]
    public bool fitCameraFovToAspectRatio = true;

    /// <summary>
    /// The offset the last Refresh added to each fitter, taken off again before the next rebuild.
    /// </summary>
    float appliedOffset;

    void Awake()
    {
    }

	internal void Refresh()
	{
		if (globeCamera == null)
		{
            globeCamera = WPM.WorldMapGlobe.instance.mainCamera.GetComponent<GlobeCamera>();
        }

		if (currentSettings == null)
		{
			Debug.LogError("No device scale settings for platform " + WanderlustPlatform.currentPlatform);
			return;
		}

		Debug.Log("Scale settings: " + currentSettings.name);

        if (globeCamera != null)
        {
            globeCamera.mapFovMult = currentSettings.mapFovMultiplier;
        }

		// E.g. 1920x1080 gives 1.78, against 1.33 for the default 800x600, so that screen counts
		// as wider than the reference.
		float aspectCurrent = (float)WanderlustPlatform.screenWidth / (float)WanderlustPlatform.screenHeight;
		float aspectRef = currentSettings.referenceResolution.x / currentSettings.referenceResolution.y;

		if(Main.Instance?.gameState?.storyLayout != null)
		{
			fitCameraFovToAspectRatio = Main.Instance.gameState.storyLayout.fitCameraFovToAspectRatio;
		}

		var useVerticalFov = aspectCurrent > aspectRef;
        if (globeCamera != null)
        {
            // With V2, a wider screen keeps aspectFraction at 1 and a narrower one shrinks it,
            // e.g. 1.0 / 1.33 = 0.75.
            if (currentSettings.useCalculationsV2)
            {
                if (useVerticalFov)
					globeCamera.aspectFraction = 1.0f;
				else
					globeCamera.aspectFraction = (aspectCurrent / aspectRef);
            }
            else if (fitCameraFovToAspectRatio)
			{
				globeCamera.aspectFraction = (aspectCurrent / aspectRef);
				useVerticalFov = aspectCurrent < Mathf.Max(1f, aspectRef); // Math incorrectly assumes 1:1 aspect games are displayed full screen using the horizontal axis
			}
            else
            {
                globeCamera.aspectFraction = 1f;
				useVerticalFov = false;
            }

			Debug.Log($"Globe cam: aspectFraction {globeCamera.aspectFraction}, useVerticalFov {useVerticalFov}");
        }

        if (currentSettings.matchWidthOrHeightDependingOnAspect)
        {
            // A screen wider than the reference matches height (1), otherwise width (0); the value
            // is written into the settings asset itself.
            currentSettings.matchWidthOrHeight = aspectCurrent > aspectRef ? 1 : 0;
        }

		Debug.LogFormat("Screen {0}x{1} {2}", WanderlustPlatform.screenWidth, WanderlustPlatform.screenHeight, aspectCurrent);
        
        if(Main.Instance != null)
        {
			Main.Instance.gameState.textScaleFactor = currentSettings.textScaleFactor;
            // Clamped to allowedAspectMultMinMax, e.g. 1.33 with the default limits of 1 and 1
            // gives 1.
            Main.Instance.gameState.aspectFraction = Mathf.Clamp(aspectCurrent / aspectRef, currentSettings.allowedAspectMultMinMax[0], currentSettings.allowedAspectMultMinMax[1]);
        }

		foreach (var scaler in canvasScalers)
		{
			scaler.uiScaleMode = currentSettings.uiScaleMode;
			scaler.scaleFactor = currentSettings.scaleFactor;
			scaler.referenceResolution = currentSettings.referenceResolution * currentSettings.resolutionScale;

			scaler.matchWidthOrHeight = currentSettings.matchWidthOrHeight;
		}

        // Keeps the fitter aspect within the reference aspect times those limits; with the default
        // limits it always equals aspectRef.
        float newAspect = Mathf.Clamp(aspectCurrent, aspectRef * currentSettings.allowedAspectMultMinMax.x, aspectRef * currentSettings.allowedAspectMultMinMax.y);

		foreach (var fitter in aspectRatioFitters)
		{
			fitter.enabled = true;
            fitter.aspectRatio = newAspect;
		}

        bool doOffset = true;
		float offset = 0;

		if(doOffset && WanderlustPlatform.vertical)
		{
			offset = 80;
		}

		// The rebuild applies the fitter's size at once, and disabling the fitter keeps it from
		// undoing the offset. On vertical platforms the height grows by 80 and the position rises
		// by 40, which with a centred pivot leaves the bottom edge in place; the last Refresh's offset
		// is taken off first, so repeated calls don't add up.
		foreach (var fitter in aspectRatioFitters)
		{
			RectTransform transform = (RectTransform)fitter.transform;
			transform.anchoredPosition -= new Vector2(0, appliedOffset/2f);
			transform.sizeDelta -= new Vector2(0, appliedOffset);
			LayoutRebuilder.ForceRebuildLayoutImmediate(transform);
			fitter.enabled = false;

			transform.anchoredPosition += new Vector2(0, offset/2f);
			transform.sizeDelta += new Vector2(0, offset);
		}
		appliedOffset = offset;
	}
}

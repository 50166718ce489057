/*
 * Per-platform scaling asset read by DeviceScaler, holding the canvas scaler mode, the reference
 * resolution and its multiplier, the width or height match, scale factors, the globe FOV
 * multiplier, and the min and max multiples of the reference aspect the layout may use.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
[CreateAssetMenu(fileName = "DeviceScaleSettings", menuName = "Wanderlust/Device scale settings", order = 25)]
public class DeviceScaleSettings : ScriptableObject
{
	public bool matchWidthOrHeightDependingOnAspect = false;
	public bool useCalculationsV2 = false;
	public CanvasScaler.ScaleMode uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
    public Vector2 referenceResolution = new Vector2(800, 600);
	public float resolutionScale = 1.0f;

    public float matchWidthOrHeight = 0.5f; // 0=width, 1=height

    public float scaleFactor = 1;

	public float textScaleFactor = 1;

	public float mapFovMultiplier = 1.0f;

	public Vector2 allowedAspectMultMinMax = new Vector2(1, 1);
}

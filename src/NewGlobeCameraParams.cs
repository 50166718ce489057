/*
 * Holds a camera preset for the globe view as a ScriptableObject: a latitude/longitude target,
 * distance, rotation, translation and flags that limit or adjust the camera. Lerp blends two
 * presets into a new instance for transitions, and the + operator applies a
 * GlobeCameraParamsModifier on top of a preset. Both build fresh instances and leave their inputs
 * untouched. OnEnable seeds a blank preset from whatever the live GlobeCamera currently uses.
 */
using System;
using JsonFx.Json;
using UnityEngine;
using WPM;
using Extensions = WPM.Extensions;


[CreateAssetMenu(fileName = "camparams", menuName = "Wanderlust/Camera preset", order = 2)]
[Serializable]
public class NewGlobeCameraParams : ScriptableObject, IEquatable<NewGlobeCameraParams>
{
	public Vector2 latlon;
	public float dist;
	public float vertDistMult = 1f;
	public int forceUniformZoomLevel = -1;
	public Vector3 rot;
	public Vector3 transl;

	public bool allowAutoCorrection = true;
	public Vector2 minLatLon = new Vector2(-60, -180);
	public Vector2 maxLatLon = new Vector2(60, 180);
	public bool interactive;
	public float enforceVertZoom = -1;
	public bool disableAutoTranslation = false;
	
	/// <summary>
	/// A preset whose latlon is still (0,0) is treated as blank and filled from the live camera's
	/// current preset, so a newly created asset starts from the view on screen. Any preset that
	/// really targets 0°,0° is overwritten the same way whenever a camera is present.
	/// </summary>
	void OnEnable()
	{
		if (latlon == Vector2.zero && WorldMapGlobe.instance != null && WorldMapGlobe.instance.mainCamera != null &&
		    WorldMapGlobe.instance.mainCamera.gameObject != null)
		{
			var globeCamera = WorldMapGlobe.instance.mainCamera.GetComponent<GlobeCamera>();
			if (globeCamera && globeCamera.cur)
			{
				var initParams = globeCamera.cur;
				CopyFrom(initParams);
			}
		}
	}
	
	/// <summary>
	/// Copies all twelve serialized fields, so the two presets compare equal under Equals
	/// afterwards.
	/// </summary>
	public void CopyFrom(NewGlobeCameraParams other)
	{
		latlon = other.latlon;
		dist = other.dist;
		vertDistMult = other.vertDistMult;
		rot = other.rot;
		transl = other.transl;
		minLatLon = other.minLatLon;
		maxLatLon = other.maxLatLon;
		interactive = other.interactive;
		allowAutoCorrection = other.allowAutoCorrection;
		disableAutoTranslation = other.disableAutoTranslation;
		forceUniformZoomLevel = other.forceUniformZoomLevel;
		enforceVertZoom = other.enforceVertZoom;
	}

	/// <summary>
	/// Builds a new instance on every call. The Mathf and Vector2 lerps clamp t to 0..1. Continuous
	/// values blend, and flags and integer settings take the destination's value.
	/// </summary>
	public static NewGlobeCameraParams Lerp(NewGlobeCameraParams srcparams, NewGlobeCameraParams destparams, float t)
	{
		var result = CreateInstance<NewGlobeCameraParams>();

		result.dist = Mathf.Lerp(srcparams.dist, destparams.dist, t);

		result.latlon[0] = Mathf.Lerp(srcparams.latlon[0], destparams.latlon[0], t);

		//skladamy kat:
		var deltaAngle = Mathf.DeltaAngle(srcparams.latlon[1], destparams.latlon[1]);
		// The longitude moves by the signed shortest difference, so a blend from 170 to -170
		// passes through 180 (delta 20, so t=0.5 gives 180) rather than sweeping back through 0.
		// The sum is not wrapped, so t=1 yields 190 rather than -170.
		result.latlon[1] = srcparams.latlon[1] + Mathf.Lerp(0, deltaAngle, t);

		for (var i = 0; i < 3; i++)
		{
			// Each Euler component uses LerpAngle so it also takes the short way around, e.g. 350
			// to 10 passes 0.
			result.rot[i] = Mathf.LerpAngle(srcparams.rot[i], destparams.rot[i], t);
		}

		for (var i = 0; i < 3; i++)
		{
			result.transl[i] = Mathf.Lerp(srcparams.transl[i], destparams.transl[i], t);
		}

		// nie interpolujemy
		result.interactive = destparams.interactive;

		result.minLatLon = Vector2.Lerp(srcparams.minLatLon, destparams.minLatLon, t);
		result.maxLatLon = Vector2.Lerp(srcparams.maxLatLon, destparams.maxLatLon, t);

		// nie interpolowane
		result.allowAutoCorrection = destparams.allowAutoCorrection;
		result.disableAutoTranslation = destparams.disableAutoTranslation;
		result.enforceVertZoom = destparams.enforceVertZoom; // do not interpolate


		result.vertDistMult = Mathf.Lerp(srcparams.vertDistMult, destparams.vertDistMult, t);
		result.forceUniformZoomLevel = destparams.forceUniformZoomLevel; // do not interpolate

		return result;
	}


	/// <summary>
	/// Offset first, then scale: dist 10 with distMod 2 and distMult 0.5 gives (10+2)*0.5 = 6.
	/// Translation follows the same rule per axis. Rotation only gets an offset, and every other
	/// field passes through unchanged.
	/// </summary>
	public static NewGlobeCameraParams operator +(NewGlobeCameraParams srcparams, GlobeCameraParamsModifier modifier)
	{
		var result = CreateInstance<NewGlobeCameraParams>();

		result.dist = (srcparams.dist + modifier.distMod) * modifier.distMult;

		result.latlon = srcparams.latlon; // do not modify

		result.rot = srcparams.rot + modifier.rotMod;

		result.transl.x = (srcparams.transl.x + modifier.translMod.x) * modifier.translMult.x;
		result.transl.y = (srcparams.transl.y + modifier.translMod.y) * modifier.translMult.y;
		result.transl.z = (srcparams.transl.z + modifier.translMod.z) * modifier.translMult.z;

		result.interactive = srcparams.interactive; // do not modify

		result.enforceVertZoom = srcparams.enforceVertZoom; // do not modify
		result.allowAutoCorrection = srcparams.allowAutoCorrection; // do not modify
		result.disableAutoTranslation = srcparams.disableAutoTranslation;
		result.minLatLon = srcparams.minLatLon; // do not modify
		result.maxLatLon = srcparams.maxLatLon; // do not modify

		result.vertDistMult = srcparams.vertDistMult; // do not modify
		result.forceUniformZoomLevel = srcparams.forceUniformZoomLevel; // do not modify

		return result;
	}


	/// <summary>
	/// A zero distance marks a preset that was never filled in, as a fresh instance has dist 0.
	/// </summary>
	public bool IsValid()
	{
		return dist != 0;
	}

	/// <summary>
	/// Only position, distance, rotation, translation and vertDistMult are compared. Limits and
	/// flags are ignored. Unity's vector == treats nearly equal vectors as equal. The null test
	/// uses UnityEngine.Object equality, so a destroyed preset also counts as null.
	/// </summary>
	public bool Equals(NewGlobeCameraParams other)
	{
		if (other == null)
			return false;
		return latlon == other.latlon && dist == other.dist && rot == other.rot && transl == other.transl &&
		       vertDistMult == other.vertDistMult;
	}

	public override string ToString()
	{
		return string.Format("[P {0} R {1} T {2} D {3}]", latlon.ToStringPrecise(), rot.ToStringPrecise(),
			transl.ToStringPrecise(), dist);
	}
}

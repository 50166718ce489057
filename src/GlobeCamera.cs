/*
 * Places a camera around a globe from a parameter set (lat/lon, distance, rotations, translation)
 * combined with a modifier; Simulate does the placement. Update calls Simulate while either
 * FloatTween runs: animator blends cur from srcparams to destparams, and modifierAnimator blends
 * curModifier from srcmod to destmod. It also calls Simulate when useAnimator is set or
 * aspectFraction changes. SetParameters and AnimateTo take presets loaded from Resources and
 * cached, and report through SettingsChanged. Serialize saves and restores cur and curModifier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WPM;

[RequireComponent(typeof(Camera)), ExecuteInEditMode]
public class GlobeCamera : MonoBehaviour {
    /// <summary>
    /// Converts distance and translation units to world units: a dist of 200 moves the camera back
    /// 2 units.
    /// </summary>
    public const float DIST_MULTIPLIER = 0.01f;
    /// <summary>
    /// A horizontal angle in degrees; calcVertivalFOV converts the final value to the vertical
    /// angle that Camera uses.
    /// </summary>
    public const float DEFAULT_FOV = 60f;

    public Transform globe;
    public NewGlobeCameraParams cur;
    public Camera cam;
    public float radius = 1;
    public bool useAnimator;
    /// <summary>
    /// While useAnimator is set, Simulate copies these over cur.latlon and cur.dist on every call.
    /// </summary>
    public float anim_lat, anim_lon, anim_dist;

    GlobeCameraParamsModifier curModifier = new GlobeCameraParamsModifier();

    FloatTween animator = new FloatTween();
    FloatTween modifierAnimator = new FloatTween();
    void OnValidate() {
        if (cur == null) {
            cur = ScriptableObject.CreateInstance<NewGlobeCameraParams>();
        }
    }

    /// <summary>
    /// Fetched lazily in SetInteractionSettings, so GetCameraSpherePoint needs a Simulate with a
    /// globe to have run first.
    /// </summary>
    WorldMapGlobe mapGlobe;

    /// <summary>
    /// The same calls save or load through ref, depending on the serializer. The key strings are
    /// what identify each value. After loading, Simulate applies the restored pose at once.
    /// </summary>
    public void Serialize(Serializer s) {
        s.BeginGroup("GlobeCamera");
        s.Serialize("cur.latlon", ref cur.latlon);
        s.Serialize("cur.dist", ref cur.dist);
        s.Serialize("cur.rot", ref cur.rot);
        s.Serialize("cur.transl", ref cur.transl);
        s.Serialize("cur.vertDistMult", ref cur.vertDistMult);
        s.Serialize("cur.allowAutoCorrection", ref cur.allowAutoCorrection);
        s.Serialize("cur.disableAutoTranslation", ref cur.disableAutoTranslation);
        s.Serialize("cur.forceUniformZoomLevel", ref cur.forceUniformZoomLevel);
        s.Serialize("cur.interactive", ref cur.interactive);
        s.Serialize("cur.minLatLon", ref cur.minLatLon);
        s.Serialize("cur.maxLatLon", ref cur.maxLatLon);
        s.Serialize("cur.enforceVertZoom", ref cur.enforceVertZoom);
        s.Serialize("curModifier.distMod", ref curModifier.distMod);
        s.Serialize("curModifier.distMult", ref curModifier.distMult);
        s.Serialize("curModifier.rotMod", ref curModifier.rotMod);
        s.Serialize("curModifier.translMult", ref curModifier.translMult);
        s.Serialize("curModifier.translMod", ref curModifier.translMod);
        s.Serialize("curModifier.fovMult", ref curModifier.fovMult);
        s.EndGroup();
        if (s.IsLoading) {
            Simulate();
        }
    }

    /// <summary>
    /// Below this distance the camera stops moving closer and narrows its field of view instead, so
    /// zooming stays smooth.
    /// </summary>
    public float closestDist = 2f;
    public Vector2 camPresetTranslationCorrection = Vector2.zero;
    public float camFOVCorrection = 1;

    public void StopAnimations() {
        animator.Stop();
        modifierAnimator.Stop();
    }

    /// <summary>
    /// The same product Simulate uses at or beyond closestDist, before the conversion to a vertical
    /// angle. With every factor at 1 it gives 60.
    /// </summary>
    public float GetMaxFov() {
        return camFOVCorrection * DEFAULT_FOV * mapFovMult * (curModifier != null ? curModifier.fovMult : 1f);
    }

    /// <summary>
    /// Scales linearly below closestDist: distance 1 with closestDist 2 gives half of GetMaxFov.
    /// </summary>
    public float GetFov(float distance) {
        if (distance < closestDist) {
            return GetMaxFov() * (distance / closestDist);
        }
        return GetMaxFov();
    }

    /// <summary>
    /// Passed as the aspect ratio to calcVertivalFOV. Update re-simulates whenever it changes.
    /// </summary>
    public float aspectFraction = 1f;

    public float mapFovMult = 1;
    /// <summary>
    /// Each transform step is relative to the result of the one before, so their order matters. The
    /// camera is put on the globe surface, looks at the centre with the globe's up, rolls by rot.z,
    /// then pitches by rot.x. It then backs off by the clamped distance, rolls by rot.y, and
    /// finally shifts by transl in its own axes.
    /// </summary>
    public void Simulate() {
        if (globe == null) {
            return;
        }
        if (cam == null) {
            cam = GetComponent<Camera>();
        }
        SetInteractionSettings();
        if (useAnimator) {
            cur.latlon = new LatLon(anim_lat, anim_lon);
            cur.dist = anim_dist;
        }
        NewGlobeCameraParams result = cur + curModifier;

        mapGlobe.UniformZoomLevel = result.forceUniformZoomLevel;

        float dist = result.dist;
        if (WanderlustPlatform.vertical) {
            dist *= result.vertDistMult;
        }
        // allow smoothness with distance < closest dist
        float realDist = GetRealDist(dist);

        // Example: dist 1 with closestDist 2 gives 30 degrees before mapFovMult and
        // camFOVCorrection, while realDist stays clamped at 2.
        float fov = curModifier.fovMult * (dist >= closestDist
            ? DEFAULT_FOV
            : DEFAULT_FOV * (dist / closestDist));

        fov *= mapFovMult;
        fov *= camFOVCorrection;

        Vector3 spherePoint = Conversion.GetSpherePointFromLatLon(result.latlon);
        // TransformDirection applies the globe's rotation, so a lat/lon stays attached to the same
        // place on the spinning globe.
        Vector3 azimuth = globe.transform.TransformDirection(spherePoint).normalized;
        Vector3 platformCenter = globe.transform.position + azimuth * radius;

        transform.position = platformCenter;
        transform.rotation = Quaternion.identity;

        float distance = (transform.position - globe.transform.position).magnitude;
        transform.LookAt(globe.transform.position, globe.transform.up);
        transform.Rotate(Vector3.forward, result.rot.z);
        transform.Rotate(Vector3.right, result.rot.x, Space.Self);

        transform.Translate(Vector3.forward * -realDist * DIST_MULTIPLIER, Space.Self);
        transform.Rotate(Vector3.forward, result.rot.y);

        if (cam != null) cam.fieldOfView = calcVertivalFOV(fov, aspectFraction);
        transform.Translate(result.transl * DIST_MULTIPLIER);
    }

    float GetRealDist(float dist) {

        return dist >= closestDist ? dist : closestDist;
    }

    /// <summary>
    /// Runs on every Simulate, so the interactivity and lat/lon limits of cur always reach
    /// WorldMapGlobe. keepStraight follows the interactive flag.
    /// </summary>
    void SetInteractionSettings() {
        if (!mapGlobe) {
            mapGlobe = globe.GetComponent<WorldMapGlobe>();
        }
        mapGlobe.allowUserRotation = cur.interactive;
        mapGlobe.minLatlon = cur.minLatLon;
        mapGlobe.maxLatlon = cur.maxLatLon;
        mapGlobe.keepStraight = cur.interactive;
    }

    /// <summary>
    /// Computes vFOV = 2·atan(tan(h/2)/aspect). For example, h = 60 with aspect 1.778 gives tan 30°
    /// ≈ 0.577, divided by 1.778 ≈ 0.325, atan ≈ 18.0°, so about 36°.
    /// </summary>
    float calcVertivalFOV(float hFOVInDeg, float aspectRatio) {
        float hFOVInRads = hFOVInDeg * Mathf.Deg2Rad;

        float vFOVInRads = 2 * Mathf.Atan(Mathf.Tan(hFOVInRads / 2) / aspectRatio);
        float vFOV = vFOVInRads * Mathf.Rad2Deg;

        return vFOV;
    }

    /// <summary>
    /// Sets a fixed starting pose and connects both tweens to their callbacks. It also creates
    /// animateToOriginalDest, which AnimateTo needs when invokeHandler is true.
    /// </summary>
    void Start() {
        transform.position = new Vector3(0, .1585089f + .4193611f, .68944f);
        transform.rotation = Quaternion.Euler(40, 180, 0);
        useAnimator = false;
        modifierAnimator.OnChange += onChangeModifier;
        modifierAnimator.OnComplete += onCompleteModifier;
        animator.OnChange += onChange;
        animator.OnComplete += onComplete;

        cam = GetComponent<Camera>();
        curModifier = new GlobeCameraParamsModifier();
        animateToOriginalDest = ScriptableObject.CreateInstance<NewGlobeCameraParams>();
    }

    public bool debug_DisableTween;
    /// <summary>
    /// Moves each running tween forward one step unless debug_DisableTween is set, and re-simulates
    /// only when a tween, useAnimator or the aspect has changed.
    /// </summary>
    void Update() {
        if (!debug_DisableTween) {
            if (animator.tweening) {
                animator.Loop();
            }
            if (modifierAnimator.tweening) {
                modifierAnimator.Loop();
            }
        }
        if (animator.tweening || modifierAnimator.tweening || useAnimator) {
            Simulate();
        }
        // lastAspectFraction starts at 0, so the first Update with aspectFraction 1 always
        // simulates once.
        if (lastAspectFraction != aspectFraction) {
            Simulate();
            lastAspectFraction = aspectFraction;
        }
    }

    float lastAspectFraction;

    /// <summary>
    /// Stops any animation and clears destparams, so ParamsAnimatedTo reports cur. cur becomes an
    /// Instantiate copy, so later edits to camparams do not move the camera. The handler receives
    /// the caller's own object.
    /// </summary>
    public void SetParameters(NewGlobeCameraParams camparams, bool invokeHandler = true, bool immediate = true) {
        animator.Stop();
        destparams = null;
        cur = Instantiate(camparams);
        Simulate();
        if (invokeHandler) {
            if (SettingsChanged != null) {
                SettingsChanged(camparams, immediate);
            }
        }
    }

    /// <summary>
    /// Keeps one copy of each preset per name. GetPreset returns a fresh copy on every call, so
    /// callers can change it freely. Vertical platforms try "&lt;preset&gt;_vert" first. A missing
    /// preset is not cached, so each call tries loading it again.
    /// </summary>
    public static NewCamParamsDict newPresets = new NewCamParamsDict();
    public class NewCamParamsDict : Dictionary<string, NewGlobeCameraParams> { }
    public static NewGlobeCameraParams GetPreset(string preset) {
        if (!newPresets.ContainsKey(preset)) {
            NewGlobeCameraParams param = null;
            if (WanderlustPlatform.vertical) {
                param = Resources.Load<NewGlobeCameraParams>("cameras/" + preset + "_vert");
            }
            if (param == null) {
                param = Resources.Load<NewGlobeCameraParams>("cameras/" + preset);
            }
            if (param == null) {
                Debug.LogError("Can't find camera preset: cameras/" + preset);
                return Instantiate(WorldMapGlobe.instance.mainCamera.GetComponent<GlobeCamera>().cur);
            }
            newPresets[preset] = Instantiate(param);
        }
        return Instantiate(newPresets[preset]);
    }

    public void SetParameters(string preset) {
        SetParameters(GetPreset(preset));
    }

    /// <summary>
    /// Keeps the destination as it was before ApplyCorrection and disableAutoTranslation changed
    /// it. This is what SettingsChanged receives when the animation completes.
    /// </summary>
    NewGlobeCameraParams animateToOriginalDest;
    bool animateToInvokeHandler;

    /// <summary>
    /// A time of zero or less falls back to SetParameters. Otherwise, with invokeHandler, camparams
    /// itself is changed: listeners may correct it and auto-translation is turned off. The animator
    /// then runs t from 0 to 1, and onChange blends from the starting cur toward it.
    /// </summary>
    public void AnimateTo(NewGlobeCameraParams camparams, float time, bool invokeHandler = true) {
        animator.Stop();
        if (time <= 0) {
            SetParameters(camparams, invokeHandler);
            return;
        }
        srcparams = cur;
        if (invokeHandler) {
            animateToOriginalDest.CopyFrom(camparams);
            if (ApplyCorrection != null) {
                ApplyCorrection(camparams);
            }

            camparams.disableAutoTranslation = true;
        }
        destparams = camparams;

        animator.Tween(0, 1, time);
        Debug.LogFormat("[worldcameraoperator] GlobeCamera.invokeHandler={0}", invokeHandler);
        animateToInvokeHandler = invokeHandler;        
    }

    public void AnimateTo(string preset, float time) {
        AnimateTo(GetPreset(preset), time);
    }

    NewGlobeCameraParams srcparams, destparams;

    /// <summary>
    /// Each step replaces cur with a new blend, while srcparams keeps the pose the animation
    /// started from. Update then calls Simulate.
    /// </summary>
    void onChange(float t) {
        if (srcparams != null && destparams != null) {
            cur = NewGlobeCameraParams.Lerp(srcparams, destparams, t);
        }
    }

    public float DistanceAnimatedTo {
        get {
            return ParamsAnimatedTo.dist;
        } 
    }

    /// <summary>
    /// Gives the destination while an animation is running, otherwise the current parameters.
    /// </summary>
    public NewGlobeCameraParams ParamsAnimatedTo {
        get {
            return destparams ?? cur;
        }
    }

    /// <summary>
    /// Snaps to a copy of the destination and clears destparams before notifying listeners with the
    /// uncorrected destination.
    /// </summary>
    void onComplete() {
        if (destparams != null) {
            cur = Instantiate(destparams);
        }
        destparams = null;
        Simulate();
        if (animateToInvokeHandler) {
            if (SettingsChanged != null) {
                SettingsChanged(animateToOriginalDest, true);
            }
        }
    }

    void onCompleteModifier() {
        curModifier = destmod;
        Simulate();
    }

    GlobeCameraParamsModifier srcmod, destmod;

    void onChangeModifier(float t) {
        curModifier = GlobeCameraParamsModifier.Lerp(srcmod, destmod, t);
    }

    /// <summary>
    /// A time of zero or less swaps the modifier in without simulating, so it shows only on the
    /// next Simulate.
    /// </summary>
    public void AnimateModifier(GlobeCameraParamsModifier mod, float time) {
        modifierAnimator.Stop();
        if (time <= 0) {
            curModifier = mod;
            return;
        }
        srcmod = curModifier;
        destmod = mod;

        modifierAnimator.Tween(0, 1, time);

    }

    public event Action<NewGlobeCameraParams, bool> SettingsChanged;
    public event Action<NewGlobeCameraParams> ApplyCorrection;

    /// <summary>
    /// Reads the map location from mapGlobe, so a Simulate must have fetched it first.
    /// </summary>
    public void UpdateLatLonFromPosition() {
        cur.latlon = Conversion.GetLatLonFromSpherePoint(GetCameraSpherePoint());
    }

    public Vector3 GetCameraSpherePoint() {
        return mapGlobe.GetCurrentMapLocation();
    }

    public override string ToString() {
        return cur != null ? string.Format("P {0} R {1} T {2} D {3}", cur.latlon, cur.rot, cur.transl, cur.dist) : "EMPTY";
    }
}


[Serializable]
public class GlobeCameraParamsModifier {
    public float distMod = 0f;
    public float distMult = 1f;
    public Vector3 rotMod = Vector3.zero;
    public Vector3 translMult = new Vector3(1f, 1f, 1f);
    public Vector3 translMod = Vector3.zero;
    public float fovMult = 1f;

    /// <summary>
    /// Rotations use LerpAngle, which takes the shorter way round: 350 to 10 at t 0.5 gives 0, not
    /// 180. All other fields blend linearly.
    /// </summary>
    public static GlobeCameraParamsModifier Lerp(GlobeCameraParamsModifier srcparams, GlobeCameraParamsModifier destparams, float t) {
        GlobeCameraParamsModifier result = new GlobeCameraParamsModifier();
        result.distMult = Mathf.Lerp(srcparams.distMult, destparams.distMult, t);
        result.fovMult = Mathf.Lerp(srcparams.fovMult, destparams.fovMult, t);
        result.distMod = Mathf.Lerp(srcparams.distMod, destparams.distMod, t);
        for (int i = 0; i < 3; i++) {
            result.rotMod[i] = Mathf.LerpAngle(srcparams.rotMod[i], destparams.rotMod[i], t);
        }
        for (int i = 0; i < 3; i++) {
            result.translMult[i] = Mathf.Lerp(srcparams.translMult[i], destparams.translMult[i], t);
        }
        for (int i = 0; i < 3; i++) {
            result.translMod[i] = Mathf.Lerp(srcparams.translMod[i], destparams.translMod[i], t);
        }
        return result;
    }
}

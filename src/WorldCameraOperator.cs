/*
 * Chooses the globe camera's target lat/lon and distance so that the visible map widgets fit on
 * screen without their UI overlapping. When the GlobeCamera reports new settings, SetCamera either
 * reapplies the saved params unchanged or runs CorrectCameraSettings. With several lat/lons and
 * visible choices, that computes the lat/lon bounds, the largest widget size as a canvas fraction,
 * a maximum distance at which the closest widget pair stops overlapping, and an ideal distance at
 * which everything fits, then blends the two and animates there. If not everything fits, it
 * unlocks scrolling inside margin-padded bounds and centres on the choice button nearest the last
 * clicked one; otherwise it only offsets the translation by a distance-scaled modifier. Start must
 * run first, since it creates the param objects the handlers write into.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Moves, rotates and zooms the camera to make sure all pins are visible
/// </summary>
public class WorldCameraOperator : MonoBehaviour
{
    /// <summary>
    /// The camera is only animated when the computed distance exceeds this.
    /// </summary>
    public const float MIN_DISTANCE = 0.0001f;

    [Header("Camera correction settings")]
    public Transform mapWidgetsParent;
    /// <summary>
    /// Multiplied by the current distance, so the offset grows as the camera zooms out.
    /// </summary>
    public Vector3 singleWidgetTranslationModifier;
    /// <summary>
    /// 0 picks the all-visible distance and 1 picks the overlap limit; the blend is then capped at
    /// the limit.
    /// </summary>
    public float lerpBetweenIdealAndMaxZoom = 0.5f;

    [Tooltip("Used to calculate viewport size of UI elements")]
    public Vector2 referenceCanvasSize;
    /// <summary>
    /// Only width and height are read, as the free fraction of the screen.
    /// </summary>
    public Rect viewportSubrect = new Rect(0, 0, 1, 1);
    public float cameraCorrectionDuration = 0.5f;
    /// <summary>
    /// Scaled by the number of latitudes visible at the chosen distance.
    /// </summary>
    public float scrollBoundsMargin;
    public int framesToWaitBeforeCorrecting = 2;

    [Space]
    [Header("Map scrolling")]
    public float minZoomLevelForScrolling = 0.03f;
    [Tooltip("Can be set to false for easier testing")]
    public bool limitScrollingArea = true;

    [HideInInspector]
    public bool active = true;
    [HideInInspector]
    public bool isInMetaLayout;
    [HideInInspector]
    public bool choicesVisible;
    /// <summary>
    /// GetButtonToCenterOn picks the choice nearest this point. It is also saved by Serialize.
    /// </summary>
    [HideInInspector]
    public Vector2 latlonOfLastButtonClicked;

    //@info: latlons provider is used instead of the list of limitsUpdaters, because in the future we can change the way of getting this points.
    //e.g. instead of using a component just get latlon point from json by id
    public ILatlonsProvider latlonsProvider;

    private GlobeCamera globeCamera;

    private WPM.WorldMapGlobe globe;

    private ICameraDistanceCalculator cameraDistanceCalculator;

    private NewGlobeCameraParams camparams;
    /// <summary>
    /// A lat/lon rectangle with x as latitude and y as longitude, rebuilt by SetMapBounds and
    /// widened by ApplyMarginToBounds.
    /// </summary>
    private Rect bounds;
    private MapElementSizeCalculator buttonCenteredOn;
    /// <summary>
    /// The last params received from the camera, copied into this instance rather than referenced.
    /// </summary>
    private NewGlobeCameraParams lastCenterMapParams;

    void Start()
    {
        // Both instances must exist before the camera events are subscribed, since the handlers
        // copy into them.
        lastCenterMapParams = ScriptableObject.CreateInstance<NewGlobeCameraParams>();
        camparams = ScriptableObject.CreateInstance<NewGlobeCameraParams>();

        if (latlonsProvider == null)
        {
            latlonsProvider = new MapAttachersLatlonsProvider(mapWidgetsParent);
        }

        active = true;
        SetGlobeCamera();

        cameraDistanceCalculator = new CombinedDistanceCalculator(
            new FixedCameraHeightDistanceCalculator(globeCamera),
            new FixedCameraFOVDistanceCalculator(globeCamera), globeCamera.closestDist);

        globe = WPM.WorldMapGlobe.instance;
    }

    private void SetGlobeCamera()
    {
        if (Main.Instance != null)
        {
            globeCamera = Main.Instance.gameState.worldCamera.GetComponent<GlobeCamera>();
        }
        else
        {
            globeCamera = FindObjectOfType<GlobeCamera>();
        }

        // Each call adds handlers; SetCamera calls this again only when globeCamera is null.
        globeCamera.SettingsChanged += HandleGlobeCameraSettingsChanged;
        globeCamera.ApplyCorrection += HandleApplyCorrection;
    }

    private void HandleGlobeCameraSettingsChanged(NewGlobeCameraParams newParams, bool immediate)
    {
        // This is a reference comparison. It skips an event that carries the stored instance
        // itself, which SetCamera passes to SetParameters.
        if (newParams != lastCenterMapParams)
        {
            Debug.LogFormat("[WorldCameraOperator] Saving last camera params {0}, interactive = {1}", newParams, newParams.interactive);
            lastCenterMapParams.CopyFrom(newParams);

            SetCamera(immediate);
        }
    }

    [ContextMenu("Refresh")]
    public void DebugSetCamera()
    {
        SetCamera();
    }

    public void SetCamera(bool immediate = true)
    {
        if (isInMetaLayout)
            return;

        Debug.Log("[WorldCameraOperator] SetCamera starting");

        if (globeCamera == null)
        {
            SetGlobeCamera();
        }

        // When auto-correction is off and translation is disabled, the saved params are reapplied
        // as they are, without any fitting.
        if (ShouldntOverrideSettings() && lastCenterMapParams.disableAutoTranslation)
        {
            Debug.LogFormat("[WorldCameraOperator] Skipping SetCamera, active = {0}", active);

            globeCamera.SetParameters(lastCenterMapParams, false, immediate);
        }
        else
        {
            CorrectCameraSettings(immediate);
        }
    }

    public void ToggleActive(bool value)
    {
        active = value;

        if (!active)
        {
            globeCamera.StopAnimations();
        }
    }

    public void CorrectCameraSettings(bool immediate = true)
    {        
        IList<Vector2> latlons = latlonsProvider.GetLatlons();
        
        // Fitting needs at least two lat/lons; with one or none, only the translation offset is
        // applied.
        if (!ShouldntOverrideSettings() && choicesVisible && latlons != null && latlons.Count > 1)
        {
            var mapElements = mapWidgetsParent.GetComponentsInChildren<MapElementSizeCalculator>().Where(element => !element.IsHidden);
            
            Debug.Log("Size calculators: " + mapElements.ToArray().Length);
            // Layout is flushed so the measured element sizes match the current UI.
            Canvas.ForceUpdateCanvases();
            
            SetMapBounds(latlons);
            Vector2 relativeSize = GetMaxRelativeSize(mapElements);
            
            // A negative enforceVertZoom means no forced distance; otherwise it replaces the
            // overlap-based limit.
            if (globeCamera.cur.enforceVertZoom < 0)
            {
                float maxDistance = CalculateBiggestAllowedDistance(mapElements, relativeSize);
                CorrectCameraPositionAndZoom(mapElements, maxDistance, relativeSize);
            }
            else
            {
                CorrectCameraPositionAndZoom(mapElements, globeCamera.cur.enforceVertZoom, relativeSize);
            }
        }
        else
        {
            if (!lastCenterMapParams.disableAutoTranslation)
            {
                DisableCameraMovement();
                // camparams receives a copy of the saved params plus the offset.
                CorrectCameraTranslation(lastCenterMapParams, camparams, immediate: immediate);
            }
        }
    }

    private void HandleApplyCorrection(NewGlobeCameraParams sourceParams)
    {
        if (!sourceParams.disableAutoTranslation)
        {
            // Source and target are the same object, and apply is false, so the offset is written
            // into sourceParams without moving the camera.
            CorrectCameraTranslation(sourceParams, sourceParams, apply: false);
        }
    }

    private void ApplyMarginToBounds(float distance)
    {
        float latMargin = cameraDistanceCalculator.GetLatitudesInViewport(distance);
        float longMargin = latMargin * globeCamera.cam.aspect;
        // For example, with 10 visible latitudes, aspect 1.5 and scrollBoundsMargin 0.1, the
        // margin is (1, 1.5) degrees.
        Vector2 margin = new Vector2(latMargin, longMargin) * scrollBoundsMargin;

        Debug.LogFormat("[WorldCameraOperator] Scroll margin: {0}", margin.ToStringPrecise());

        bounds.min -= margin;
        bounds.max += margin;
    }

    private void CorrectCameraTranslation(NewGlobeCameraParams source, NewGlobeCameraParams target, bool apply = true, bool immediate = true)
    {
        if (isInMetaLayout)
            return;

        Vector3 origTransl = source.transl;
        // For example, a modifier of (0, 0.1, 0) at distance 2 gives an offset of (0, 0.2, 0).
        Vector3 translation = singleWidgetTranslationModifier * (source.dist);

        // origTransl is read before CopyFrom because source and target can be the same object.
        // CopyFrom also runs before transl is set, so it does not overwrite the offset.
        target.CopyFrom(source);
        target.transl = origTransl + translation;

        Debug.LogFormat("[WorldCameraOperator] Changed translation from {2} to {0} immediate={1}", target.transl.ToStringPrecise(), immediate, origTransl.ToStringPrecise());

        if (apply)
        {
            if (immediate)
            {
                Debug.LogFormat("[WorldCameraOperator] SetParameters to {0}", target);
                globeCamera.SetParameters(target, false, true);
            }
            else
            {
                Debug.LogFormat("[WorldCameraOperator] Animate to {0}", target);
                globeCamera.AnimateTo(target, cameraCorrectionDuration);
            }
        }
    }

    bool ShouldntOverrideSettings()
    {
        return !active ||
            (globeCamera.cur != null && !globeCamera.cur.allowAutoCorrection);
    }

    Vector2 GetCameraCenter(IEnumerable<MapElementSizeCalculator> mapElements, float distance)
    {
        // Latitude degrees covered by one reference-canvas pixel at this distance.
        float latitudeToMercator = UIToLatLon(distance).x;

        MapElementSizeCalculator highestElement = null;
        MapElementSizeCalculator lowestElement = null;

        foreach (var element in mapElements)
        {
            if (highestElement == null)
                highestElement = element;

            if (lowestElement == null)
                lowestElement = element;

            // highestElement ends with the largest latitude (x) and lowestElement with the
            // smallest.
            if (highestElement.LatLon.x < element.LatLon.x)
                highestElement = element;

            if (lowestElement.LatLon.x > element.LatLon.x)
                lowestElement = element;
        }

        // The top extent of the northernmost pin minus the bottom extent of the southernmost, in
        // latitudes. For example, 40 px and 20 px at 0.01°/px give 0.2, so the centre moves 0.1°
        // north. With no elements, the shift is 0.
        float verticalMidPoint = (highestElement != null ? highestElement.TopLeftExtentsFromPin.y * latitudeToMercator : 0) -
            (lowestElement != null ? lowestElement.BottomRightExtentsFromPin.y * latitudeToMercator : 0);

        return bounds.center + new Vector2(verticalMidPoint, 0) / 2;
    }

    Vector2 UIToLatLon(float distance)
    {
        double fovRad = globeCamera.GetFov(distance);
        // GetFov is treated as degrees and converted to radians. The distance is never taken below
        // closestDist, and the frustum height is 2·d·tan(fov/2).
        double frustumHeightAtCamMinDist = 2.0f * Mathf.Max(globeCamera.closestDist, distance) * 0.01f * Math.Tan(fovRad * 0.5f * Math.PI / 180); // meters
        double frustumHeight = frustumHeightAtCamMinDist;
        double frustumWidth = frustumHeight * globeCamera.cam.aspect;

        // Frustum size per reference-canvas pixel on each axis.
        double eachUISizeLat = frustumHeight * (1 / referenceCanvasSize.y);
        double eachUISizeLon = frustumWidth * (1 / referenceCanvasSize.x);

        float distanceInLatitudes = (float)WPM.Conversion.GetDistanceInLatitudes(eachUISizeLat);
        // Longitude width depends on the current camera latitude.
        float distanceInLongitudes = (float)WPM.Conversion.GetDistanceInLongitudes(eachUISizeLon, globeCamera.cur.latlon.x);

        return new Vector2(distanceInLatitudes, distanceInLongitudes);
    }

    float CorrectCameraPositionAndZoom(IEnumerable<MapElementSizeCalculator> mapElements, float maxDistance, Vector2 relativeSize)
    {
        float cameraDistanceWithEverythingVisible = GetCameraDistanceWithEverythingVisible(relativeSize);

        if (float.IsInfinity(maxDistance))
        {
            // Infinity comes from CalculateBiggestAllowedDistance when no distinct pair exists.
            maxDistance = cameraDistanceWithEverythingVisible;
        }

        // For example, with ideal 4, max 2 and lerp 0.5, the blend is 3 and the result is 2. With
        // max 6, the result is 5.
        float cameraDistance = Mathf.Min(maxDistance, Mathf.Lerp(cameraDistanceWithEverythingVisible, maxDistance, lerpBetweenIdealAndMaxZoom));

        Debug.LogFormat("[WorldCameraOperator] Max distance is {0}, previous distance was {2}, ideal distance is {3}, final distance is {1}",
            maxDistance, cameraDistance, globeCamera.DistanceAnimatedTo, cameraDistanceWithEverythingVisible);

        if (cameraDistance > MIN_DISTANCE)
        {
            //Finds center of all pins. Is then moved based on if everything fits in zoom level or not
            var rawCenter = GetCameraCenter(mapElements, cameraDistance);
            // The centre may be replaced by a button's centre or by the current camera lat/lon
            // when not everything fits.
            var correctedCenter = CenterCameraOnButtonIfNotEverythingVisible(mapElements, rawCenter, cameraDistanceWithEverythingVisible, cameraDistance);
            
            Debug.LogFormat("[WorldCameraOperator] Center position is {0}, adjusted position is {1}", bounds.center.ToStringPrecise(), correctedCenter.ToStringPrecise());

            SetCameraParams(correctedCenter, cameraDistance);
            globeCamera.AnimateTo(camparams, cameraCorrectionDuration);
        }

        return cameraDistance;
    }

    float GetCameraDistanceWithEverythingVisible(Vector2 relativeSize)
    {
        // bounds.yMin/yMax are longitudes, and bounds.x is the minimum latitude used for the
        // longitude scale.
        float distanceInLongitudesDegs = WPM.Conversion.GetDistanceFromLongitudes(bounds.yMin, bounds.yMax, bounds.x);
        // Dividing by aspect puts the width on the same scale as the height, so the two can be
        // compared.
        float distanceInLongitudes = distanceInLongitudesDegs / globeCamera.cam.aspect;
        float distanceInLatitudes = WPM.Conversion.GetDistanceFromLatitudes(bounds.xMin, bounds.xMax);

        float pinDistance = Mathf.Max(distanceInLongitudes, distanceInLatitudes);
        float dist;

        //@info: if it's width
        if (pinDistance == distanceInLongitudes)
        {
            // The free fraction is the viewport size minus the widest widget plus 20 canvas
            // pixels. For example, 1 − 0.2 + 20/1000 gives 0.82, so the frustum must span the pin
            // spread divided by 0.82.
            float freeSpace = viewportSubrect.width - relativeSize.x + 20 / referenceCanvasSize.x;
            dist = cameraDistanceCalculator.GetDistance(distanceInLongitudes / freeSpace);
        }
        else
        {
            float freeSpace = viewportSubrect.height - relativeSize.y + 20 / referenceCanvasSize.y;
            dist = cameraDistanceCalculator.GetDistance(distanceInLatitudes / freeSpace);
        }

        return dist;
    }

    private bool MoreThanOneChoice(IEnumerable<MapElementSizeCalculator> mapElements)
    {
        // Choice views are summed over non-hidden elements, returning as soon as the total passes
        // 1. A single element holding two choices is enough.
        int choiceCount = 0;

        foreach(var element in mapElements)
        {
            if (!element.IsHidden)
            {
                if (element.choiceGroupContainerView.groupView) // choice group exists
                {
                    choiceCount += element.choiceGroupContainerView.groupView.choiceViews.Count; // add the number of choices to the running sum
                }

                if (choiceCount > 1) // we're done, more than one... 
                    return true;
            }
        }

        return false;
    }

    Vector2 CenterCameraOnButtonIfNotEverythingVisible(
        IEnumerable<MapElementSizeCalculator> mapElements,
        Vector2 cameraPosition,
        float cameraDistanceWithEverythingVisible,
        float cameraDistance)
    {
        // A closer distance than the all-visible one means some pins fall off screen, so scrolling
        // is enabled within the padded bounds.
        if (cameraDistance < cameraDistanceWithEverythingVisible)
        {
            // set scroll margin
            ApplyMarginToBounds(cameraDistance);
            EnableCameraMovement();
            
            if (MoreThanOneChoice(mapElements))
            {
                Main.Instance.ShowInteractivityInfo();
            }

            // center map on button
            buttonCenteredOn = GetButtonToCenterOn(mapElements);

            if (buttonCenteredOn != null)
            {
                // The button's own centre is computed from the per-pixel lat/lon size at the
                // chosen distance.
                return buttonCenteredOn.GetCenterLatLon(UIToLatLon(cameraDistance));
            }

            // With no button, the current view is kept if it lies inside the padded bounds.
            if (globeCamera.cur != null && bounds.Contains(globeCamera.cur.latlon))
            {
                return globeCamera.cur.latlon;
            }
        }
        else
        {
            // Everything fits, so user rotation is locked and the computed centre is used.
            DisableCameraMovement();
        }

        return cameraPosition;
    }

    MapElementSizeCalculator GetButtonToCenterOn(IEnumerable<MapElementSizeCalculator> mapElements)
    {
        // Null-conditional access makes an element without a group drop out, because a null count
        // compared with 0 is false.
        var candidates = mapElements.Where(element => element.choiceGroupContainerView?.groupView?.choiceViews.Count > 0);
        MapElementSizeCalculator result = null;

        foreach (var candidate in candidates)
        {
            // The strict comparison keeps the earlier candidate on ties.
            if (result == null || Vector2.Distance(latlonOfLastButtonClicked, candidate.LatLon) < Vector2.Distance(latlonOfLastButtonClicked, result.LatLon))
            {
                result = candidate;
            }
        }

        Debug.LogFormat("[WorldCameraOperator] Centering on {0}", result);
        
        return result;
    }

    bool CameraZoomChanged(float cameraDistance)
    {
        return globeCamera.cur.dist != cameraDistance;
    }

    public Vector2? FindPlayerLocation()
    {
        var playerWidget = GetPlayerWidget();
        // Returns null when there is no child named "[Player]".
        return playerWidget ? playerWidget.GetComponent<MapAttacher>().latlon : (Vector2?)null;
    }

    Transform GetPlayerWidget()
    {
        return mapWidgetsParent.Find("[Player]");
    }

    float CalculateBiggestAllowedDistance(IEnumerable<MapElementSizeCalculator> mapElements, Vector2 relativeSize)
    {
        Debug.LogFormat("[WorldCameraOperator] Starting dist is: {0}", globeCamera.anim_dist);

        MapElementSizeCalculator elementA, elementB;
        var smallestWorldDistance = FindSmallestDistance(mapElements, out elementA, out elementB);
        // A NaN distance is treated as no pair found. Infinity is returned, and
        // CorrectCameraPositionAndZoom then uses the all-visible distance.
        if (float.IsNaN(smallestWorldDistance.x) || float.IsNaN(smallestWorldDistance.y))
            return float.PositiveInfinity;

        var smallestUIDistance = GetUISizeBetweenElements(elementA, elementB);

        Debug.LogFormat("[WorldCameraOperator] Smallest world distance is: {0}; UI distance is {1}", smallestWorldDistance.ToStringPrecise(), smallestUIDistance.ToStringPrecise());

        // For example, a pair 2° apart whose facing extents total 200 px on a 1000 px canvas (0.2)
        // allows at most a 10° frustum before they touch.
        Vector2 mapSizeAtMaxDist = smallestWorldDistance / (smallestUIDistance / referenceCanvasSize);
        Debug.Log("[WorldCameraOperator] Max frustum is: " + mapSizeAtMaxDist.ToStringPrecise());

        float distVert = cameraDistanceCalculator.GetDistance(mapSizeAtMaxDist.y);
        // Horizontal span is divided by aspect to give an equivalent vertical span.
        float distHoriz = cameraDistanceCalculator.GetDistance(mapSizeAtMaxDist.x / globeCamera.cam.aspect);
        Debug.LogFormat("[WorldCameraOperator] Camera distance candidates: {0}, {1}", distVert, distHoriz);
        // The larger candidate is taken because separation on one axis avoids overlap. It is
        // capped at 20.
        return Math.Min(20, Mathf.Max(distVert, distHoriz));
    }

    Vector2 GetUISizeBetweenElements(MapElementSizeCalculator elementA, MapElementSizeCalculator elementB)
    {
        Vector2 size;
        // If A is west of B, A's right extent and B's left extent face the gap.
        if (elementA.LatLon.y < elementB.LatLon.y)
        {
            size.x = elementA.BottomRightExtentsFromPin.x + elementB.TopLeftExtentsFromPin.x;
        }
        else
        {
            size.x = elementA.TopLeftExtentsFromPin.x + elementB.BottomRightExtentsFromPin.x;
        }

        // If A is north of B, A's bottom extent and B's top extent face the gap.
        if (elementA.LatLon.x > elementB.LatLon.x)
        {
            size.y = elementA.BottomRightExtentsFromPin.y + elementB.TopLeftExtentsFromPin.y;
        }
        else
        {
            size.y = elementA.TopLeftExtentsFromPin.y + elementB.BottomRightExtentsFromPin.y;
        }

        return size;
    }

    Vector2 GetMaxRelativeSize(IEnumerable<MapElementSizeCalculator> calculators)
    {
        Vector2 size = Vector2.zero;

        foreach (var calculator in calculators)
        {
            var calculatorSize = calculator.GetSize();

            size.x = Mathf.Max(calculatorSize.x, size.x);
            size.y = Mathf.Max(calculatorSize.y, size.y);
        }

        Debug.LogFormat("[WorldCameraOperator] Max UI element size is {0}", size.ToStringPrecise());

        // Width and height maxima may come from different elements.
        return size / referenceCanvasSize;
    }

    Vector2 FindSmallestDistance(IEnumerable<MapElementSizeCalculator> mapElements, out MapElementSizeCalculator element1, out MapElementSizeCalculator element2)
    {
        element1 = element2 = null;

        var currentDist = float.PositiveInfinity;
        var latlonA = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
        var latlonB = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
        
        foreach (var elemA in mapElements)
        {
            foreach (var elemB in mapElements)
            {
                // Every ordered pair is compared, and pairs at identical LatLon are skipped.
                if (elemA.LatLon != elemB.LatLon && elemA.GetDistance(elemB) < currentDist)
                {
                    latlonA = elemA.LatLon;
                    latlonB = elemB.LatLon;
                    currentDist = elemA.GetDistance(elemB);
                    element1 = elemA;
                    element2 = elemB;
                }
            }
        }
        
        if (element1 != null && element2 != null)
        {
            Debug.LogFormat("[WorldCameraOperator] Smallest distance is {0} <-> {1}", element1.name, element2.name);
        }
        
        Vector2 latlong;
        // Latitude distance goes into y and longitude distance into x, measured at A's latitude,
        // to match screen axes.
        latlong.y = WPM.Conversion.GetDistanceFromLatitudes(latlonA.x, latlonB.x);
        latlong.x = WPM.Conversion.GetDistanceFromLongitudes(latlonA.y, latlonB.y, latlonA.x);
        return latlong;
    }

    void EnableCameraMovement()
    {
        camparams.interactive = true;
        globe.allowUserRotation = true;

        if (limitScrollingArea)
        {
            // The scroll limits go to both the globe and camparams, and only when
            // limitScrollingArea is set.
            globe.maxLatlon = camparams.maxLatLon = bounds.max;
            globe.minLatlon = camparams.minLatLon = bounds.min;
        }
    }

    void DisableCameraMovement()
    {
        camparams.interactive = false;
        // The previous scroll limits are left in place.
        globe.allowUserRotation = false;
    }

    void SetMapBounds(IEnumerable<Vector2> latlons)
    {
        Vector2 minPoint = new Vector2(Mathf.Infinity, Mathf.Infinity);
        Vector2 maxPoint = new Vector2(-Mathf.Infinity, -Mathf.Infinity);

        foreach (var latlon in latlons)
        {
            minPoint.x = Mathf.Min(minPoint.x, latlon.x);
            minPoint.y = Mathf.Min(minPoint.y, latlon.y);

            maxPoint.x = Mathf.Max(maxPoint.x, latlon.x);
            maxPoint.y = Mathf.Max(maxPoint.y, latlon.y);
        }

        bounds = Rect.MinMaxRect(minPoint.x, minPoint.y, maxPoint.x, maxPoint.y);
    }

    void SetCameraParams(Vector2 mid, float dist)
    {
        SetCameraParams(mid, dist, Vector3.zero, Vector3.zero);
    }

    void SetCameraParams(Vector2 mid, float dist, Vector3 rotation, Vector3 translation)
    {
        // Rotation and translation are reset, and vertDistMult is set to 1, on every call.
        if (camparams == null)
            camparams = ScriptableObject.CreateInstance<NewGlobeCameraParams>();

        camparams.dist = dist;
        camparams.latlon = mid;
        camparams.rot = rotation;
        camparams.transl = translation;
        camparams.vertDistMult = 1;
    }

    public IEnumerator Serialize(Serializer s, LoadingPhase part = LoadingPhase.none)
    {
        s.BeginGroup("WorldCameraOperator");

        // Saved data uses this key string, so existing saves only load while it stays unchanged.
        s.Serialize("latlonOfLastButtonCenteredOn", ref latlonOfLastButtonClicked);

        s.Serialize("lastCenterMapParams.latlon", ref lastCenterMapParams.latlon);
        s.Serialize("lastCenterMapParams.dist", ref lastCenterMapParams.dist);
        s.Serialize("lastCenterMapParams.rot", ref lastCenterMapParams.rot);
        s.Serialize("lastCenterMapParams.transl", ref lastCenterMapParams.transl);
        s.Serialize("lastCenterMapParams.vertDistMult", ref lastCenterMapParams.vertDistMult);
        s.Serialize("lastCenterMapParams.allowAutoCorrection", ref lastCenterMapParams.allowAutoCorrection);
        s.Serialize("lastCenterMapParams.disableAutoTranslation", ref lastCenterMapParams.disableAutoTranslation);
        s.Serialize("lastCenterMapParams.forceUniformZoomLevel", ref lastCenterMapParams.forceUniformZoomLevel);
        s.Serialize("lastCenterMapParams.interactive", ref lastCenterMapParams.interactive);
        s.Serialize("lastCenterMapParams.minLatLon", ref lastCenterMapParams.minLatLon);
        s.Serialize("lastCenterMapParams.maxLatLon", ref lastCenterMapParams.maxLatLon);

        s.EndGroup();

        // After loading, the restored params are applied through SetCamera.
        if (s.IsLoading)
            SetCamera();

        yield break;
    }

}

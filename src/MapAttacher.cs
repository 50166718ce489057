/*
 * Pins a UI element over a point on the globe and fades it out as that point turns away from the
 * view. Awake caches the globe, the world camera and the map UI canvas with its camera. Init sets
 * the target either as latitude/longitude, turned into a point in the globe's local space, or as a
 * fixed world position. Every frame, Update maps the target through the world camera to the screen
 * and then onto the canvas, and recomputes the alpha that GetAlpha returns.
 */
using UnityEngine;

public class MapAttacher : MonoBehaviour {

    public static Vector2 debug_lastScreenPosition = Vector2.negativeInfinity;

    public bool disableGrayingWithDistance;

    Vector3 sphereCoords;
    RectTransform rectTransform;
    public Vector2 latlon;
    Transform mapTransform;
    Camera worldCam;
    public Camera mapUICam { get; private set; }
    RectTransform canvasTransform;
    public Vector2 offset;
    public Vector2 latLonOffset;

    Vector3 pos3d;
    bool updateFromLatLon = true;
    float currentAlpha;

    WPM.WorldMapGlobe globe;
    GlobeCamera globeCamera;

    void Awake() {

        rectTransform = (RectTransform)transform;

        mapTransform = WPM.WorldMapGlobe.instance.transform;
        worldCam = Main.Instance.gameState.worldCamera;

        var mapUICanvas = Main.Instance.gameState.mapUICanvas.GetComponent<Canvas>();
        canvasTransform = mapUICanvas.GetComponent<RectTransform>();
        mapUICam = mapUICanvas.worldCamera;

        currentAlpha = 1f;

        globe = WPM.WorldMapGlobe.instance;
        globeCamera = WPM.WorldMapGlobe.instance.mainCamera.GetComponent<GlobeCamera>();
    }

    public void Init(Vector2 latlon) {

        // The offset is used only for the sphere point; latlon keeps the value passed in, and
        // Update and Refresh add the offset again.
        var latLon = latlon + latLonOffset;
        double lat = latLon.x;
        double lon = latLon.y;

        sphereCoords = WPM.Conversion.GetSpherePointFromLatLon(lat, lon, 0);

        this.latlon = latlon;

        updateFromLatLon = true;
        Update();
    }

    public void Init(Vector3 pos) {

        pos3d = pos;

        updateFromLatLon = false;
        Update();
    }

    [ContextMenu("Refresh")]
    public void Refresh() {

        sphereCoords = WPM.Conversion.GetSpherePointFromLatLon(latlon + latLonOffset);

        currentAlpha = 1f;
    }

    void Update() {

        Vector3 worldPos = updateFromLatLon ? mapTransform.TransformPoint(sphereCoords) : pos3d;
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(worldCam, worldPos);

        Vector2 localPos;
        // If the screen point can't be mapped onto the canvas plane, the previous anchored
        // position is kept.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasTransform, screenPos, mapUICam, out localPos)) {
            rectTransform.anchoredPosition = localPos + offset;
        }

        debug_lastScreenPosition = screenPos;

        // Alpha is recomputed only for lat/lon targets, so a world-position target keeps the last
        // alpha it had.
        if (updateFromLatLon) {

            LatLon me = latlon + latLonOffset;
            LatLon cam = globeCamera.cur.latlon;

            // DeltaAngle wraps at ±180, so longitudes 170 and -170 are 20 degrees apart, not 340.
            float latDel = Mathf.Abs(Mathf.DeltaAngle(me.lat, cam.lat));
            float lonDel = Mathf.Abs(Mathf.DeltaAngle(me.lon, cam.lon));

            float deg = Mathf.Max(latDel,lonDel);

            // Alpha is full below 40 degrees and falls linearly to zero at 50; at 45 degrees it is
            // 1 - 5/10 = 0.5.
            if (deg < 40f || disableGrayingWithDistance) {
                currentAlpha = 1f;
            } else if (deg < 50f) {
                currentAlpha = 1f - (deg - 40f) / 10f;
            } else {
                currentAlpha = 0f;
            }
        }
    }

    public float GetAlpha() {
        return currentAlpha;
    }

    public void ForceUpdate() {
        Update();
    }
}

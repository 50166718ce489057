/*
 * Copies the inspector's latitude/longitude, distance and rotation into the globe camera's current
 * state once, at Start; later edits are not reapplied.
 */
using UnityEngine;

public class Test3DWorld : MonoBehaviour
{
    public GlobeCamera globeCamera;
    public Vector2 latLon;
    public float distance;
    public Vector3 rotation;

	void Start ()
    {
        ApplySettings();
    }

    private void ApplySettings()
    {
        globeCamera.cur.latlon = latLon;
        globeCamera.cur.dist = distance;
        globeCamera.cur.rot = rotation;
    }
}

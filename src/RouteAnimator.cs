/*
 * Builds a ribbon mesh that follows a path of latitude/longitude points across the globe and grows
 * from its start to its end over duration seconds. SetStyle has to run before Start or Restart to
 * take effect, because Start copies lineMaterial, and nothing is drawn until SetVertices has
 * stored at least two points. Each frame UpdateLine turns elapsed time into a share of the path
 * length. SetProgressByDistance then samples the path at fixed steps, lifts each sample into an
 * arc and adds a pair of vertices across the line. The vertex, normal and UV lists are cleared and
 * refilled on every rebuild.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UXUI;
using WPM;

public class RouteAnimator : MonoBehaviour
{
    public float lineWidth = 0.01f;
    public Color color;
    public float arcElevation;
    public float duration;
    public Material lineMaterial;

    private float startTime;
    private List<Vector3> vertices = new List<Vector3>();
    private List<Vector3> normals = new List<Vector3>();
    private List<Vector2> uvs = new List<Vector2>();
    private List<Color> colors = new List<Color>();

    private float startAltitude;
    private float endAltitude;

    private MeshFilter _mf;
    private MeshRenderer _lr;

    /// <summary>
    /// Makes sure the renderer and filter exist, since Start and every rebuild use them without
    /// null checks.
    /// </summary>
    void OnEnable()
    {
        _lr = GetComponent<MeshRenderer>();
        if (_lr == null)
        {
            _lr = gameObject.AddComponent<MeshRenderer>();
        }
        _mf = GetComponent<MeshFilter>();
        if (_mf == null)
        {
            _mf = gameObject.AddComponent<MeshFilter>();
        }
    }

    public void Restart()
    {
        Start();
    }

    void Start()
    {
        startTime = Time.time;
        // Each animator gets its own copy of the style's material, so setting its colour leaves
        // the shared asset unchanged.
        _lr.sharedMaterial = Instantiate(lineMaterial);
        _lr.sharedMaterial.color = color;

        ApplyPalette applyPalette = GetComponent<ApplyPalette>();
        if (!applyPalette)
        {
            applyPalette = gameObject.AddComponent<ApplyPalette>();
        }

        var colorPropertyPath = new ColorPropertyPath
        {
            path = "material0/_Color",
            colorName = "route bkg"

        };
        applyPalette.fields.Add(colorPropertyPath);
        applyPalette.TryInit();

        UpdateLine();
    }

    private void OnDestroy()
    {
        Palettes.Instance.RemoveDynamicMaterial(_lr.material);
    }

    void Update()
    {
        UpdateLine();
    }

    /// <summary>
    /// Adds one cross-section of the ribbon: two vertices lineWidth to either side of point,
    /// perpendicular to both the travel direction and the outward sphere normal. A zero direction
    /// gives no usable side vector, so the pair is skipped. U is t_default for solid style and
    /// t_dotted for dotted, and V is 0 on one edge and 1 on the other.
    /// </summary>
    void AddVertex(Vector3 point, Vector3 dir, float t_default, float t_dotted)
    {
        if (dir.ExactlyEquals(Vector3.zero))
        {
            Debug.LogError("Dir zero, not good");
            return;
        }
        Vector3 normal = point.normalized;
        var binorm = Vector3.Cross(normal, dir);
        binorm.Normalize();
        vertices.Add(point + binorm * lineWidth);
        vertices.Add(point + binorm * -lineWidth);
        normals.Add(normal);
        normals.Add(normal);

        var t = style == ELineStyle.solid ? t_default : t_dotted;
        uvs.Add(new Vector2(t, 0));
        uvs.Add(new Vector2(t, 1));
    }

    ELineStyle style = ELineStyle.solid;
    /// <summary>
    /// Only picks the material; Start or Restart must run afterwards to copy it onto the renderer.
    /// </summary>
    public void SetStyle(ELineStyle style)
    {
        if (style == ELineStyle.dotted)
        {
            lineMaterial = Prefabs.Instance.RouteMaterial_Dotted;
        }
        else
        {
            lineMaterial = Prefabs.Instance.RouteMaterial_Default;
        }
        this.style = style;
    }

    LatLon[] latlon;

    /// <summary>
    /// Stores the path and its total length in km, the sum of each leg's distance; input with fewer
    /// than two points is ignored and the earlier path is kept.
    /// </summary>
    public void SetVertices(LatLon[] latlon)
    {
        if (latlon == null || latlon.Length < 2)
        {
            return; // Need at least start and end points (should never happen as long as a valid path is found)
        }
        this.latlon = latlon;

        pathLength = 0;
        for (var i = 0; i < latlon.Length - 1; i++)
        {
            pathLength += LatLon.DistanceKm(latlon[i], latlon[i + 1]);
        }
    }

    /// <summary>
    /// t is a share of the path: with a 2000 km path, t = 0.25 draws the first 500 km. Values
    /// outside 0 to 1 are clamped later.
    /// </summary>
    public void SetProgress(float t)
    {
        var dist = t * pathLength;
        SetProgressByDistance(dist);
    }

    /// <summary>
    /// Adds up leg lengths until it finds the leg that holds dist, then interpolates inside it. The
    /// unclamped lerp lets a negative dist extend backwards along the first leg, and a dist past
    /// the end returns the last point. With arcElevation set, the point lies on the straight chord
    /// between sphere points; otherwise it is interpolated in latitude/longitude first.
    /// </summary>
    Vector3 GetSpherePointAtDistance(float dist)
    {
        float accum = 0;
        for (var i = 0; i < latlon.Length - 1; i++)
        {
            LatLon p0 = latlon[i];
            LatLon p1 = latlon[i + 1];

            var sp0 = Conversion.GetSpherePointFromLatLon(p0);
            var sp1 = Conversion.GetSpherePointFromLatLon(p1);
            float d = LatLon.DistanceKm(p0, p1);
            float nextAccum = accum + d;
            if (dist <= nextAccum)
            {
                var tt = (dist - accum) / d;
                if (arcElevation != 0)
                {
                    return Vector3.LerpUnclamped(sp0, sp1, tt);
                }
                else
                {
                    return Conversion.GetSpherePointFromLatLon(Vector2.LerpUnclamped(p0, p1, tt));
                }
            }
            accum = nextAccum;
        }
        return Conversion.GetSpherePointFromLatLon(latlon[latlon.Length - 1]); // We should never get here, but just to be safe
    }

    float pathLength;
    void SetProgressByDistance(float maxDist)
    {
        maxDist = Mathf.Clamp(maxDist, 0, pathLength);

        if (latlon == null || latlon.Length < 2)
        {
            return; // Need at least start and end points (should never happen as long as a valid path is found)
        }

        colors.Clear();
        vertices.Clear();
        normals.Clear();
        uvs.Clear();

        Vector3[] spherePoints = latlon.Select(elem => Conversion.GetSpherePointFromLatLon(elem)).ToArray();

        startAltitude = spherePoints[0].magnitude;
        endAltitude = spherePoints[spherePoints.Length - 1].magnitude;

        // With the default lineWidth of 0.01 this is 100 km: a sample is taken every 100 km, and
        // each sample's direction comes from points 100 km before and after it.
        var extrudeDist = 10f * lineWidth * 1000;

        var extrudeDistanceKm = extrudeDist;
        for (var j = 0.0f; ; j += extrudeDist)
        {
            // The last sample is placed exactly at maxDist, so the line ends where the progress
            // value says.
            if (j > maxDist)
            {
                j = maxDist;
            }
            var from = j - extrudeDistanceKm;
            var to = j + extrudeDistanceKm;

            var p0 = GetSpherePointAtDistance(from);
            var p1 = GetSpherePointAtDistance(to);
            var mp = (p0 + p1) * .5f;
            var fp = (p1 - p0) * 1000;
            var dir = fp.normalized;

            // lt is the sample's position along the whole path, so the arc peaks at the middle and
            // meets the surface at both ends. For example, arcElevation 0.1 puts the midpoint 10%
            // above the interpolated altitude.
            var lt = Mathf.Clamp01(j / pathLength);
            float sine = Mathf.Sin(lt * Mathf.PI) * arcElevation;

            float altitude = Mathf.Lerp(startAltitude, endAltitude, lt);
            Vector3 point = mp.normalized * altitude * (1f + sine);
            // tt is the sample's share of the drawn part. If the drawn length fits within one step
            // it counts as finished at once, so only a middle pair and an end cap are added.
            var tt = maxDist <= extrudeDist ? 1 : Mathf.Clamp01(j / maxDist);

            // The first and last samples get an extra cap pair, pushed lineWidth back or forward,
            // with U set to 0 and 1.
            if (tt == 0)
            {
                AddVertex(point - dir * lineWidth, dir, 0, 0);
            }
            AddVertex(point, dir, .5f, lt);

            if (tt == 1)
            {
                AddVertex(point + dir * lineWidth, dir, 1, 1);
            }

            // Only the sample at maxDist gives tt 1, so the loop ends after it.
            if (tt == 1)
            {
                break;
            }
        }

        // The mesh is refilled on every call, which means every frame while the line is animating.
        Mesh mesh = _mf.mesh ? _mf.mesh : new Mesh();
        mesh.Clear();
        _mf.mesh = mesh;
        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uvs);

        {
            List<int> triangles = new List<int>();

            // Each index i adds two triangles spanning vertices i to i+3, joining neighbouring
            // cross-section pairs.
            for (var i = 0; i < vertices.Count - 3; i++)
            {
                triangles.Add(i + 0);
                triangles.Add(i + 1);
                triangles.Add(i + 2);
                triangles.Add(i + 1);
                triangles.Add(i + 3);
                triangles.Add(i + 2);
            }
            mesh.SetTriangles(triangles, 0);
        }
    }

    /// <summary>
    /// A duration of 0 draws the whole path at once. When progress reaches 1 in play mode, the
    /// component removes itself, which leaves the last mesh on the MeshFilter and stops further
    /// rebuilds.
    /// </summary>
    void UpdateLine()
    {
        float t;
        if (duration == 0)
        {
            t = 1.0f;
        }
        else
        {
            t = (Time.time - startTime) / duration;
        }
        SetProgress(t);
        if (t >= 1.0f)
        {
            t = 1;
            if (Application.isPlaying)
            {
                Destroy(this);
            }
        }
    }
}

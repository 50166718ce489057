/*
 * Keeps an Inspector-edited list of parsed lat/lon points and line settings. In the editor it
 * rebuilds the serialized path description from them on every validation. While selected, it draws
 * the path on the globe as gizmo segments.
 */
using Malee;
using System.Linq;
using UnityEngine;

/// <summary>
/// Allows user to define map paths in Inspector
/// </summary>
[ExecuteInEditMode]
public class MapPath : MonoBehaviour
{

    [Header("Path")]
    [Reorderable(elementNameProperty = "inputString", forceExpandable=true)]
    public LatLonParserList positions;

    [Header("Look")]
    public LineSettings settings;

    [HideInInspector]
    [SerializeField]
    public PathDesc desc;

    public LatLon[] GetLatLonPositions()
    {
        return positions.Select(elem => elem.latlon).ToArray();
    }

    public Vector2[] GetVector2Positions()
    {
        return positions.Select(elem => (Vector2) elem.latlon).ToArray();
    }

    public void OnValidate()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null even
        // though the C# object still exists.
        if (this == null) // destroyed
            return;
        
        desc = new PathDesc(new LineSettings(settings), GetLatLonPositions());
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = settings.color;

        if (positions.Length == 1)
        {
            Gizmos.DrawSphere(WPM.Conversion.GetSpherePointFromLatLon(positions[0].latlon), 0.0005f);
        }
        else if (positions.Length > 1)
        {
            var spherePoints = positions.Select(elem => WPM.Conversion.GetSpherePointFromLatLon(elem.latlon)).ToArray();
            for (int i = 0; i < spherePoints.Length - 1; i++)
            {
                // The colour fades from green toward red along the path. With 3 points, segment 0
                // gets t = 0 and segment 1 gets t = 1/3, so the final segment never reaches pure
                // red.
                Gizmos.color = Color.Lerp(Color.green, Color.red, 1f * i / (1f * spherePoints.Length));
                
                Gizmos.DrawLine(spherePoints[i], spherePoints[i + 1]);
            }
        }
    }
}

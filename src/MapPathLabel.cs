/*
 * Places a label on the globe, either at its own lat/lon or at a point on a MapPath. When
 * selected, it draws that point as a gizmo sphere together with the path. Label texts are kept in
 * a reorderable list of entries that can carry an icon and a travel-visibility flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Malee;

[Serializable]
public class LabelText
{
    public bool header;
    public string text = "";
    public Sprite icon;
    public bool showInTravel = true;
}
[Serializable]
public class LabelTextList : ReorderableArray<LabelText>
{ }

public class MapPathLabel : UIMonoBehaviour
{
    private const string childName = "[widget]";

    [Reorderable]
    public LabelTextList texts;

    public LabelAlignment alignment;
    public MapPath mapPath; // for lining on a map path
    	
	[Range(0, 1)]
	public float positionOnPath; // on a map path

	public LatLonParser position; // for the independent align

	public Color color = Color.green;
	
	public float DebugSphereRadius = 0.00005f;
	public DescSettings settings;
	
	/// <summary>
	/// The fallback reads transform.parent, so a label left without mapPath must sit under a parent
	/// object.
	/// </summary>
	void Awake () //if mapPath is not defined, try to get parent
	{
		if (mapPath == null)
			mapPath = transform.parent.GetComponent<MapPath>();
	}

	public LatLon GetLatLon()
	{
		// AlignToPathByLocation turns the free position into a path fraction and then reads the
		// point at that fraction back, so the label lands on the path. Any other alignment value
		// yields LatLon.zero.
		return alignment == LabelAlignment.Global
			? position.latlon
			: alignment == LabelAlignment.AlignToPathByFraction
				? (LatLon)mapPath.desc.GetPositionOnPath(positionOnPath)
				: alignment == LabelAlignment.AlignToPathByLocation
					? (LatLon) mapPath.desc.GetPositionOnPath(mapPath.desc.GetFractionOfPath(position.latlon))
			: LatLon.zero;
	}

	void OnDrawGizmosSelected()
	{
		// The parent path is drawn too, so the label's sphere is seen against the route it belongs
		// to.
		if (GetComponentInParent<MapPath>()) 
			GetComponentInParent<MapPath>().OnDrawGizmosSelected(); //draw its map path
		
		var spherePoint = WPM.Conversion.GetSpherePointFromLatLon(GetLatLon());

		Gizmos.color = color;
		Gizmos.DrawSphere(spherePoint, DebugSphereRadius);
	}
}

/*
 * A Vector2 tween (positions on screen or lat/lon on the map).
 */
using UnityEngine;

public class Vector2Tween : TypeTween<Vector2>
{
	protected override Vector2 Lerp(Vector2 from, Vector2 to, float t)
	{
		return from + (to - from) * t;
	}
}

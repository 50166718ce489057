/*
 * Caches target's corners in uiCamera viewport space each time the component is enabled. GetRekt
 * turns them into a Rect.
 */
using UnityEngine;

public class MapCameraVieportScaler : MonoBehaviour
{
	private readonly Vector3[] viewportCorners = new Vector3[4];

	public RectTransform target;
	public Camera uiCamera;

	void OnEnable()
	{
		target.GetWorldCorners(viewportCorners);
		for (int i = 0; i < viewportCorners.Length; i++)
			viewportCorners[i] = uiCamera.WorldToViewportPoint(viewportCorners[i]);
	}

	/// <summary>
	/// Unity orders the corners bottom-left, top-left, top-right. The values stay as they were at
	/// the last OnEnable.
	/// </summary>
	public Rect GetRekt()
	{
		var x = viewportCorners[0].x;
		var y = viewportCorners[0].y;
		var height = viewportCorners[1].y - viewportCorners[0].y;
		var width = viewportCorners[2].x - viewportCorners[0].x;

		return new Rect(x, y, width, height);
	}
}

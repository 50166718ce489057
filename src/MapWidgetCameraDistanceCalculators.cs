/*
 * Three ways to convert between frustum height, camera distance and the latitude span in view.
 * CombinedDistanceCalculator switches between two others at a distance threshold. The fixed-FOV
 * model lifts the camera 0.01 height units per distance unit past closestDist. The fixed-height
 * model keeps the camera at 0.01 × closestDist and treats distance as view angle divided by half
 * the maximum FOV.
 */
using UnityEngine;

public class CombinedDistanceCalculator : ICameraDistanceCalculator
{
	private readonly ICameraDistanceCalculator belowThresholdCalculator;
	private readonly ICameraDistanceCalculator aboveThresholdCalculator;
	private readonly float threshold;

	public CombinedDistanceCalculator(ICameraDistanceCalculator belowThresholdCalculator, ICameraDistanceCalculator aboveThresholdCalculator, float threshold)
	{
		this.belowThresholdCalculator = belowThresholdCalculator;
		this.aboveThresholdCalculator = aboveThresholdCalculator;
		this.threshold = threshold;
	}

	/// <summary>
	/// The below calculator's result is kept unless it exceeds threshold. Only then does the above
	/// calculator recompute.
	/// </summary>
	public float GetDistance(float frustumHeight)
	{
		float distanceFromBelow = belowThresholdCalculator.GetDistance(frustumHeight);
		return distanceFromBelow > threshold ? aboveThresholdCalculator.GetDistance(frustumHeight) : distanceFromBelow;
	}

	public float GetLatitudesInViewport(float distance)
	{
		// A distance equal to threshold goes to the above calculator.
		return distance < threshold ? belowThresholdCalculator.GetLatitudesInViewport(distance) : aboveThresholdCalculator.GetLatitudesInViewport(distance);
	}
}

public class FixedCameraFOVDistanceCalculator : ICameraDistanceCalculator
{
	private const float HEIGHT_PER_DISTANCE_UNIT = 0.01f;
	private readonly float distanceThreshold;
	private readonly float minCameraHeight;
	private readonly GlobeCamera camera;

	public FixedCameraFOVDistanceCalculator(GlobeCamera camera)
	{
		this.camera = camera;
		distanceThreshold = camera.closestDist;
		minCameraHeight = distanceThreshold * HEIGHT_PER_DISTANCE_UNIT;
	}

	public float GetDistance(float frustumHeight)
	{
		// Example: frustumHeight 2 and max FOV 90 give tan 45° = 1, so height 1. With closestDist
		// 100, minCameraHeight is 1, giving distance 100.
		float cameraHeight = frustumHeight / (2f * Mathf.Tan(0.5f * camera.GetMaxFov() * Mathf.Deg2Rad));
		return distanceThreshold + (cameraHeight - minCameraHeight) / HEIGHT_PER_DISTANCE_UNIT;
	}

	public float GetLatitudesInViewport(float distance)
	{
		float cameraHeight = (distance - distanceThreshold) * HEIGHT_PER_DISTANCE_UNIT;
		float fov = camera.GetMaxFov();
		// Mathf.Asin returns NaN when its argument leaves −1 to 1.
		return Mathf.Asin(cameraHeight * Mathf.Tan(fov * Mathf.Deg2Rad) / camera.radius) * Mathf.Rad2Deg;
	}
}

public class FixedCameraHeightDistanceCalculator : ICameraDistanceCalculator
{
	private readonly GlobeCamera camera;

	public FixedCameraHeightDistanceCalculator(GlobeCamera camera)
	{
		this.camera = camera;
	}

	private float DegreesPerUnit
	{
		get { return 0.5f * camera.GetMaxFov(); }
	}

	private float CameraHeight
	{
		get { return 0.01f * camera.closestDist; }
	}

	public float GetDistance(float frustumHeight)
	{
		// Example: closestDist 100 gives height 1. Frustum height 2 gives apex 2 × atan(1) = 90°.
		// With max FOV 60, that is 90 / 30 = 3.
		return CalculateApexAngle(frustumHeight) / DegreesPerUnit;
	}

	private float CalculateApexAngle(float frustumHeight)
	{
		return 2 * Mathf.Atan(frustumHeight * 0.5f / CameraHeight) * Mathf.Rad2Deg;
	}

	public float GetLatitudesInViewport(float distance)
	{
		return Mathf.Asin(CameraHeight * Mathf.Tan(distance * DegreesPerUnit * Mathf.Deg2Rad) / camera.radius) * Mathf.Rad2Deg;
	}
}

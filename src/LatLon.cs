/*
 * Stores a latitude/longitude pair in degrees and wraps both into range on construction. It also
 * provides great-circle distance, angle-aware interpolation, value equality and implicit
 * conversion to and from Vector2 as (lat, lon).
 */
using System;
using UnityEngine;

[System.Serializable]
public struct LatLon {

	private static LatLon _zero = new LatLon(0f,0f);

	public float lat;
	public float lon;

	public float this[int index] {
		get {
			if (index == 0) {
				return lat;
			} else if (index == 1) {
				return lon;
			} else {
				Debug.LogError("invalid index for LatLon");
				// An out-of-range index logs an error and reads as zero instead of throwing.
				return.0f;
			}
		}
		set {
			if (index == 0) {
				lat = value;
			} else if (index == 1) {
				lon = value;
			} else {
				Debug.LogError("invalid index for LatLon");
			}
		}
	}

	public static LatLon zero {
		get { return _zero; }
	}

	public LatLon(float _lat, float _lon) {
		// A latitude within ±90 is kept as is; otherwise it is wrapped into [-90, 90). For
		// example, 100 becomes Repeat(190, 180) - 90 = -80. A longitude is wrapped into [-180,
		// 180), so 190 becomes Repeat(370, 360) - 180 = -170.
		this.lat = Mathf.Abs(_lat) <= 90f ? _lat : Mathf.Repeat(_lat + 90f, 180f) - 90f;
		this.lon = Mathf.Repeat(_lon + 180f, 360f) - 180f;
	}

	public void Set(float _lat, float _lon) {
		lat = Mathf.Abs(_lat) <= 90f ? _lat : Mathf.Repeat(_lat + 90f, 180f) - 90f;
		lon = Mathf.Repeat(_lon + 180f, 360f) - 180f;
	}

	public static LatLon Lerp(LatLon a, LatLon b, float t) {
		// LerpAngle takes the short way across the seam. Lerp from lon 170 to -170 at t = 0.5
		// gives 180, which the constructor wraps to -180.
		return new LatLon(Mathf.LerpAngle(a.lat, b.lat, t), Mathf.LerpAngle(a.lon, b.lon, t));
	}

	override public string ToString() {
		return "[" + lat + ":" + lon + "]";
	}

	public override int GetHashCode() {
		return lat.GetHashCode() ^ lon.GetHashCode();
	}

	public override bool Equals(object other) {
		if (other is LatLon) {
			var o = (LatLon)other;
			// float.CompareTo treats NaN as equal to NaN, so two LatLons holding NaN compare equal
			// here, unlike with ==.
			return lat.CompareTo(o.lat) == 0 && lon.CompareTo(o.lon) == 0;
		}
		return false;
	}

	/// <summary>
	/// Uses the haversine formula with a mean Earth radius of 6371 km and returns metres. Inputs
	/// are in degrees and are converted to radians first.
	/// </summary>
	public static float Distance(LatLon a, LatLon b) {
		var R = 6371e3f;
		var fi1 = a.lat * Mathf.Deg2Rad;
		var fi2 = b.lat * Mathf.Deg2Rad;
		var dfi = (b.lat - a.lat) * Mathf.Deg2Rad;
		var dlm = (b.lon - a.lon) * Mathf.Deg2Rad;
		var q = Mathf.Sin(dfi / 2) * Mathf.Sin(dfi / 2) + Mathf.Cos(fi1) * Mathf.Cos(fi2) * Mathf.Sin(dlm / 2) * Mathf.Sin(dlm / 2);
		var c = 2 * Mathf.Atan2(Mathf.Sqrt(q), Mathf.Sqrt(1 - q));
		var result = R * c;
		return result;
	}

	public static float DistanceKm(LatLon a, LatLon b) {
		return Distance(a, b) / 1000f;
	}
		
	// Vector2 interop

	public static LatLon operator +(LatLon a, LatLon b) {
		return new LatLon(a.lat + b.lat, a.lon + b.lon);
	}
	public static LatLon operator -(LatLon a, LatLon b) {
		return new LatLon(a.lat - b.lat, a.lon - b.lon);
	}
	public static bool operator ==(LatLon lhs, LatLon rhs) {
		return lhs.Equals(rhs);
	}
	public static bool operator !=(LatLon lhs, LatLon rhs) {
		return !(lhs.Equals(rhs));
	}
	public static implicit operator Vector2(LatLon v) {
		return new Vector2(v.lat, v.lon);
	}
	public static implicit operator LatLon(Vector2 v) {
		return new LatLon(v.x, v.y);
	}
	/// <summary>
	/// Scaling goes through the constructor, so the result is re-wrapped. For example, lon 120 * 2
	/// = 240 becomes -120.
	/// </summary>
	public static LatLon operator *(LatLon a, float b) {
		return new LatLon(a.lat * b, a.lon * b);
	}
	/// <summary>
	/// Normalizes the (lat, lon) pair as a plain 2D vector, not as a direction on the sphere.
	/// </summary>
	public Vector2 normalized { get { return ((Vector2)this).normalized; } }
}

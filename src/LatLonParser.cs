/*
 * Pairs a LatLon with its source text and a validity flag.
 */
using UnityEngine;

[System.Serializable]
public struct LatLonParser {
	public LatLon latlon;
	public string inputString;
	public bool valid;

	public float lat {
		get { return latlon.lat; }
	}

	public float lon {
		get { return latlon.lon; }
	}
}

/*
 * Eases the label's local position from startPos to destPos over duration seconds, and asks the
 * map for a new camera shot each frame.
 */
using UnityEngine;

namespace WPM {

	/// <summary>
	/// Animates a label.
	/// </summary>
    public class LabelAnimator : MonoBehaviour {

    	public Vector3 destPos;
    	public Vector3 startPos;
    	public float duration;
        public WorldMapGlobe map;
    	
    	float startTime;

    	void Start () {
    		startTime = Time.time;
    	}
    	
    	// Update is called once per frame
    	void Update () {
    		float t = (Time.time - startTime) / duration;
    		transform.localPosition = Vector3.Lerp(startPos, destPos, Mathf.SmoothStep(0f, 1f, t));
    		// SmoothStep clamps t, so the last frame lands on destPos; Destroy removes just this
    		// component.
    		if (t >= 1f) {
    			Destroy(this);
    		}
            if (map!=null) {
                map.requestMapperCamShot = true;
            }
    	}
    }
}

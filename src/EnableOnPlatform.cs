/*
 * Keeps the object active only on the listed platforms whose current orientation matches
 * layoutType, where HorizontalOrVertical matches both. Any other case deactivates it, and after
 * the first Awake each enable runs the check again.
 */
using System;
using UnityEngine;
using System.Linq;

public enum LayoutType { Horizontal, Vertical, HorizontalOrVertical }

public class EnableOnPlatform : MonoBehaviour
{
	public Platform[] platforms;
	public LayoutType layoutType = LayoutType.HorizontalOrVertical;
	private bool started;

	void Awake ()
	{
		if (platforms.Contains (WanderlustPlatform.currentPlatform) 
            &&(layoutType == LayoutType.HorizontalOrVertical
            || layoutType == LayoutType.Horizontal && !WanderlustPlatform.vertical
            || layoutType == LayoutType.Vertical && WanderlustPlatform.vertical)
        ) {

		} else {
			gameObject.SetActive (false);
		}

		started = true;
	}

	void OnEnable ()
	{
		if(started) {
			Awake();
		}
	}
}

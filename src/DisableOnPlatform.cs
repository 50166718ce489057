/*
 * Deactivates the object on the listed platforms; after the first Start, each enable runs the
 * check again.
 */
using System;
using UnityEngine;
using System.Linq;

public class DisableOnPlatform : MonoBehaviour
{
	public Platform[] platforms;
	private bool started;

	void Start ()
	{
		if (platforms.Contains (WanderlustPlatform.currentPlatform)) {
			gameObject.SetActive (false);
		}

		started = true;
	}

	void OnEnable ()
	{
		if (started) {
			Start ();
		}
	}
}

/*
 * Hides its own object at Start and shows it again once settings have loaded, but only when debug
 * is allowed and keyboard control is off. Its button handler opens debug panel 5.
 */
using System.Collections;
using UnityEngine;

public class ToggleDebugWidgets : MonoBehaviour
{
	void Start()
	{
		Debug.Log("Disabling debug widgets");
		gameObject.SetActive(false);
		// A coroutine started on the object just deactivated would not run, so it runs on Main
		// instead.
		MonoSingleton<Main>.Instance.StartCoroutine( Start_() );
	}
	
	IEnumerator Start_ () 
	{
		while (!MonoSingleton<Settings>.Instance.SettingsLoaded) 
		{
			yield return null;
		}

		if (WanderlustDebugParadise.allowDebug && ! WanderlustPlatform.keyboardControl) 
		{
			Debug.Log("Enabling debug widgets");
			gameObject.SetActive(true);
		}
	}


    public void ToggleDebugButtons()
	{
		if( ! WanderlustDebugParadise.allowDebug )
			return;
		
		MonoSingleton<WanderlustDebugParadise>.Instance.TogglePanel(5);
	}
}

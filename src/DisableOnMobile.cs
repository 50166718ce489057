/*
 * Keeps the object active only on desktop, checking again each time it is enabled.
 */
using UnityEngine;

public class DisableOnMobile : MonoBehaviour
{
	
	void Awake ()
	{
		gameObject.SetActive (WanderlustPlatform.desktop);
	}
	
	void OnEnable ()
	{
		gameObject.SetActive (WanderlustPlatform.desktop);
	}
	
}

/*
 * Deactivates the quit button on enable unless running on desktop or tvOS.
 */
using UnityEngine;

public class QuitButtonController : MonoBehaviour
{
	private void OnEnable()
	{
		gameObject.SetActive(WanderlustPlatform.desktop || WanderlustPlatform.currentPlatform == Platform.tvOS);
	}
}

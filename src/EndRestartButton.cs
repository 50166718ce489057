/*
 * Forwards a restart button click to the end state's Complete.
 */
using UnityEngine;

public class EndRestartButton : MonoBehaviour
{
	public void OnClickRestartButton()
	{
		MonoSingleton<Main>.Instance.endState.Complete();
	}
}

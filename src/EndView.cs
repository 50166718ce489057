/*
 * The end-of-story panel that EndState fills in: hidden from the start, shown on entering the end
 * state (under the fade panel, which then fades out) and hidden again on leaving it.
 */
using UnityEngine;

public class EndView : MonoBehaviour
{
	public void Init()
	{
		gameObject.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}

/*
 * Each frame enables the CanvasGroup's raycast blocking and interactability only while its alpha
 * exceeds alphaThreshold, so a faded-out group stops taking input; clearing either flag leaves
 * that setting alone.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class CanvasGroupOpacityInteractionEnabler : MonoBehaviour 
{
	CanvasGroup canvasGroup;

	public bool blocksRaycasts = true;
	public bool interactable = true;

    public float alphaThreshold = 0f;

	void OnEnable()
	{
		canvasGroup = GetComponent<CanvasGroup>();
	}

    void Update()
    {
        if (blocksRaycasts)
        {
            canvasGroup.blocksRaycasts = canvasGroup.alpha > alphaThreshold;
        }
        if (interactable)
        {
            canvasGroup.interactable = canvasGroup.alpha > alphaThreshold;
        }
    }
}

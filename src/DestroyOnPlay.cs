/*
 * Removes its game object at once when it wakes during play.
 */
using UnityEngine;

public class DestroyOnPlay : MonoBehaviour
{
    private void Awake()
    {
        if (Application.isPlaying)
        {
            DestroyImmediate(gameObject);
        }
    }
}

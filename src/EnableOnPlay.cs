/*
 * Activates each listed game object when this component wakes.
 */
using UnityEngine;

public class EnableOnPlay : MonoBehaviour
{
    public GameObject[] objects;
    
    private void Awake()
    {
        foreach (var go in objects)
        {
            go.SetActive(true);
        }
    }
}

/*
 * Deactivates its game object when running outside the editor.
 */
using UnityEngine;

public class EditorGizmo : MonoBehaviour
{
    private void Awake()
    {
        if (!Application.isEditor)
        {
            gameObject.SetActive(false);
        }
    }
}

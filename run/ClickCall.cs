// Unity's persistent onClick listener as a scene or prefab holds it: on Awake it makes the Button
// beside it call `method` on `target`. A clone made by Instantiate refers to its own target.
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class ClickCall : MonoBehaviour
{
    public Component target;
    public string method;

    void Awake()
    {
        var m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
        GetComponent<Button>().onClick.AddListener(() => m.Invoke(target, null));
    }
}

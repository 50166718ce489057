/*
 * Serializable named set of GameObjects to hide and show.
 */
using UnityEngine;

[System.Serializable]
public class UILayoutSnapshot
{
    public string name;
    public GameObject[] hide;
    public GameObject[] show;
}

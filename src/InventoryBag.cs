/*
 * Serializable inventory bag data: a name, two icon sprites and a size.
 */
using UnityEngine;

[System.Serializable]
public class InventoryBag
{
    public string name;
    public Sprite icon;
    public Sprite icon_small;
    public int size;
}

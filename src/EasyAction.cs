using System;
using UnityEngine;

[Serializable]
public class EasyAction : IComparable
{
    public EasyTimeMode timeMode;
    public float time;
    public float absTime;

    [Header("Rect transform")]
    public EasyKeyMode useOffset;
    public Vector2 offset;                      // offset from initial position or position on map
    public EasyKeyMode useRotation;
    public float rotation;                      // rotation in degrees
    public EasyKeyMode useScale;                // scale from 0 to 1
    public float scale = 1;

    [Header("Color and alpha")]
    public EasyKeyMode useColor;                // color of the graphic
    public Color color;
    public EasyKeyMode useAlpha;                // color.a of the graphic
    public float alpha = 1;
    public EasyKeyMode useGroupAlpha;           // canvas group alpha
    public float groupAlpha = 1;

    [Header("Attachment")]
    public EasyKeyMode attachToMap;
    public Vector2 latLonOffset;                // object lat lon attachment should be at
    public string loc;                          // name of location

    [Header("Image")]
    public EasyKeyMode useImage;                // turn on to change sprite, set to 0 for no change
    public Sprite sprite;

    public string warning = "";

    public int CompareTo(object o)
    {
        if (o is EasyAction)
        {
            EasyAction other = (EasyAction)o;
            return time.CompareTo(other.time);
        }
        return -1;
    }
}

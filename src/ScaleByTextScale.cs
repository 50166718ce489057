/*
 * Scales a UI element once at start by the player's text scale factor, either through its
 * transform or through the font sizes of every TextMeshPro text below it, inactive ones included.
 */
using TMPro;
using UnityEngine;
using UXUI;

// Limitation: Creating new components at runtime with this one activated will not work. You have to deactivate the component before instantiating the object and its children.
public class ScaleByTextScale : UIMonoBehaviour
{
    public enum ScaleByTextScaleMode
    {
        transform,
        text
    }

    public ScaleByTextScaleMode mode;

    public float extraScale = 1f;

    void Awake()
    {
    }

    void Start()
    {
        var factor = Main.Instance.gameState.textScaleFactor;
        // extraScale only strengthens enlargement: a factor of 1.2 with extraScale 1.5 gives 1.8,
        // while 0.9 stays 0.9.
        if (factor > 1)
        {
            factor *= extraScale;
        }
        if (mode == ScaleByTextScaleMode.transform)
        {
            rectTransform.localScale = new Vector3(factor, factor, factor);
        }
        else if (mode == ScaleByTextScaleMode.text)
        {
            foreach (var text in GetComponentsInChildren<TextMeshProUGUI>(true))
            {
                text.fontSizeMax *= factor;
                text.fontSize *= factor;
            }
        }
    }
}

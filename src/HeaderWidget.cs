/*
 * Wraps the first child TextMeshProUGUI found in Awake, exposing its text and changing only its
 * alpha.
 */
using UnityEngine;
using TMPro;

public class HeaderWidget : MonoBehaviour {
    TextMeshProUGUI myText;
    void Awake() {
        myText = GetComponentInChildren<TextMeshProUGUI>();
    }

    public string text {
        get {
            return myText.text;
        }
        set {
            myText.text = value;
        }
    }

    public void setAlpha(float a) {
        myText.color = myText.color.setAlpha(a);
    }
}

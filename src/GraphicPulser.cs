/*
 * Each frame advances timer by speed and sets the alpha of graphic and of every entry in graphics
 * from pulseCurve at the timer's fractional part. With speed 1 that gives one pulse per second, by
 * default rising from 0.5 to 1 and back.
 */
using UnityEngine;

public class GraphicPulser : MonoBehaviour
{
    public UnityEngine.UI.Graphic graphic;
    public UnityEngine.UI.Graphic[] graphics;
	public float speed = 1;
    public AnimationCurve pulseCurve = new AnimationCurve(new Keyframe(0, 0.5f), new Keyframe(0.5f, 1f), new Keyframe(1, 0.5f));
    public float timer;

    void Update()
    {
        timer += speed * Time.deltaTime;
        graphic.color = graphic.color.setAlpha(pulseCurve.Evaluate(timer % 1f));

        foreach(var multiple in graphics)
        {
            multiple.color = multiple.color.setAlpha(pulseCurve.Evaluate(timer % 1f));
        }
    }
}

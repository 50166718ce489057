// Stand-in for inkle's SLayout (global namespace): a component that reads and writes a UI object's
// position, scale, rotation, colour and alphas as plain properties. Properties set inside the
// `anim` of Animate move from their old values to the new ones over `duration` seconds of game time
// (after `delay`), stepped in this component's Update; `done` runs when they arrive.
// x and y are the local position (y grows downwards when originTopLeft); the colour is the
// Graphic's (white when there is none) and groupAlpha the CanvasGroup's (added when set).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SLayout : MonoBehaviour
{
    public bool originTopLeft;

    enum Channel { X, Y, Scale, Rotation, R, G, B, A, GroupAlpha, Count }

    class Animation
    {
        public float duration, delay, elapsed;
        public Action done;
        public float[] from, to;
        public readonly HashSet<Channel> channels = new HashSet<Channel>();
    }

    readonly List<Animation> animations = new List<Animation>();
    Animation defining;

    public bool isAnimating => animations.Count > 0;

    public float x { get => Get(Channel.X); set => Set(Channel.X, value); }
    public float y { get => Get(Channel.Y); set => Set(Channel.Y, value); }
    public float scale { get => Get(Channel.Scale); set => Set(Channel.Scale, value); }
    public float rotation { get => Get(Channel.Rotation); set => Set(Channel.Rotation, value); }
    public float alpha { get => Get(Channel.A); set => Set(Channel.A, value); }
    public float groupAlpha { get => Get(Channel.GroupAlpha); set => Set(Channel.GroupAlpha, value); }

    public Color color
    {
        get => new Color(Get(Channel.R), Get(Channel.G), Get(Channel.B), Get(Channel.A));
        set { Set(Channel.R, value.r); Set(Channel.G, value.g); Set(Channel.B, value.b); Set(Channel.A, value.a); }
    }

    public void Animate(float duration, Action anim, Action done = null)
    {
        Animate(duration, 0f, anim, done);
    }

    public void Animate(float duration, float delay, Action anim, Action done = null)
    {
        var animation = new Animation { duration = duration, delay = delay, done = done, from = ReadAll() };
        var outer = defining;
        defining = animation;
        try { anim(); }
        finally { defining = outer; }
        animation.to = ReadAll();
        foreach (var channel in animation.channels) Put(channel, animation.from[(int)channel]);
        animations.Add(animation);
    }

    void Update()
    {
        foreach (var animation in animations.ToArray())
        {
            animation.elapsed += Time.deltaTime;
            if (animation.elapsed < animation.delay) continue;
            float t = animation.duration > 0 ? Mathf.Clamp01((animation.elapsed - animation.delay) / animation.duration) : 1f;
            foreach (var channel in animation.channels)
                Put(channel, Mathf.Lerp(animation.from[(int)channel], animation.to[(int)channel], t));
            if (t < 1f) continue;
            animations.Remove(animation);
            animation.done?.Invoke();
        }
    }

    void Set(Channel channel, float value)
    {
        defining?.channels.Add(channel);
        Put(channel, value);
    }

    float[] ReadAll()
    {
        var values = new float[(int)Channel.Count];
        for (int i = 0; i < values.Length; i++) values[i] = Get((Channel)i);
        return values;
    }

    float Get(Channel channel)
    {
        switch (channel)
        {
            case Channel.X: return transform.localPosition.x;
            case Channel.Y: return originTopLeft ? -transform.localPosition.y : transform.localPosition.y;
            case Channel.Scale: return transform.localScale.x;
            case Channel.Rotation: return transform.localEulerAngles.z;
            case Channel.GroupAlpha:
                var group = GetComponent<CanvasGroup>();
                return group ? group.alpha : 1f;
            default:
                var graphic = GetComponent<Graphic>();
                return graphic ? graphic.color[channel - Channel.R] : 1f;
        }
    }

    void Put(Channel channel, float value)
    {
        switch (channel)
        {
            case Channel.X:
                var p = transform.localPosition; p.x = value; transform.localPosition = p;
                break;
            case Channel.Y:
                var q = transform.localPosition; q.y = originTopLeft ? -value : value; transform.localPosition = q;
                break;
            case Channel.Scale:
                transform.localScale = new Vector3(value, value, 1f);
                break;
            case Channel.Rotation:
                var e = transform.localEulerAngles; e.z = value; transform.localEulerAngles = e;
                break;
            case Channel.GroupAlpha:
                var group = GetComponent<CanvasGroup>();
                if (!group) group = gameObject.AddComponent<CanvasGroup>();
                group.alpha = value;
                break;
            default:
                var graphic = GetComponent<Graphic>();
                if (!graphic) break;
                var c = graphic.color; c[channel - Channel.R] = value; graphic.color = c;
                break;
        }
    }
}

/*
 * Plays a list of keyed actions on a UI object. Play picks or instantiates the target, snapshots
 * its current state, applies a key at time zero, and starts a coroutine on the target's player
 * that runs once per frame until the last key's time. Each frame, Animate finds the keys around
 * the elapsed time, applies every key up to the earlier one in full through ApplyKey, and blends
 * toward the later one through ApplyLerp. The snapshot fields hold the values from the last
 * applied key and are the start of each blend; lastKeyApplied makes each key apply at most once
 * per play.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A timeline object - holds the list of keys,
// and handles actually making any changes in a coroutine

[CreateAssetMenu(fileName = "Timeline", menuName = "Wanderlust/Easy Timeline", order = 4)]
public class EasyTimeline : ScriptableObject
{
    public string name;

    public GameObject target;
    public GameObject targetPrefab;

    [Malee.Reorderable("timeDescription")]
    public EasyActionList keys;

    public bool isPlaying { get; private set; }

    private EasyPlayer player;
    private float startTime;
    private float currentTime;
    private float totalTime;

    public void Play()
    {
        // Exactly one of target and targetPrefab must be set.
        if (!target && !targetPrefab)
        {
            Debug.LogError("Target or target prefab needs to be set in timeline");
            return;
        }
        if (target && targetPrefab)
        {
            Debug.LogError("Both target and target prefab cannot be set in timeline");
            return;
        }

        // A prefab is instantiated under the map UI canvas, and Finish destroys that copy again.
        if (targetPrefab)
        {
            target = Instantiate(targetPrefab, Main.Instance.gameState.mapUICanvas);
            target.name = "[easy-anim: " + name + "]";
            Debug.LogFormat("{0}: created object from prefab: {1}", target.name, targetPrefab.name);
        }

        // With no keys the play finishes at once, which also destroys an instantiated prefab copy.
        if (keys.Length == 0)
        {
            Debug.LogErrorFormat("EasyTimeline {0} has no keys.", name);
            Finish();
            return;
        }

        Debug.LogFormat("{0}: play", name);
        isPlaying = true;
        player = target.GetComponent<EasyPlayer>();
        if (!player)
        {
            player = target.AddComponent<EasyPlayer>();
        }
        // These reads set the start values for the first blend. The GetComponent checks avoid the
        // player getters, which would add a CanvasGroup or MapAttacher.
        initialPosition = player.rectTransform.anchoredPosition;

        alpha = 1.0f;
        if (player.GetComponent<Graphic>())
        {
            alpha = player.graphic.color.a;
        }
        groupAlpha = 1.0f;
        if (player.GetComponent<CanvasGroup>())
        {
            groupAlpha = player.canvasGroup.alpha;
        }
        offset = Vector2.zero;
        if (player.GetComponent<MapAttacher>())
        {
            offset = player.mapAttacher.offset;
        }
        // Only the z angle and the x scale are kept, because keys rotate about z and scale
        // uniformly.
        rotation = player.rectTransform.rotation.eulerAngles.z;
        scale = player.rectTransform.localScale.x;
        color = Color.white;
        if (player.GetComponent<Graphic>())
        {
            color = player.graphic.color;
        }
        loc = LatLon.zero;
        if (player.GetComponent<MapAttacher>())
        {
            loc = (LatLon)player.mapAttacher.latlon;
        }
        latLonOffset = Vector2.zero;
        if (player.GetComponent<MapAttacher>())
        {
            latLonOffset = player.mapAttacher.latLonOffset;
        }

        // The last key's absTime is the play length, and Animate's search assumes the keys are
        // sorted by absTime.
        totalTime = keys[keys.Length - 1].absTime;
        startTime = Time.time;
        currentTime = 0.0f;
        lastKeyApplied = -1;

        // A key at time zero is applied at once instead of being blended toward.
        if (keys[0].absTime == 0)
        {
            ApplyKey(0);
        }

        // The coroutine runs on the target's player component, so it stops if that object is
        // destroyed or deactivated.
        player.StartCoroutine(Play_());
    }

    IEnumerator Play_()
    {
        var wait = new WaitForEndOfFrame();
        // The body runs at least once. The loop ends after the first frame whose elapsed time
        // passes totalTime.
        do
        {
            yield return wait;
            currentTime = Time.time - startTime;
            Animate();
        }
        while (currentTime <= totalTime);

        // make sure all frames have been applied
        for (int i = lastKeyApplied + 1; i < keys.Length; i++)
        {
            ApplyKey(i);
        }

        Finish();
    }

    private void Finish()
    {
        if (targetPrefab)
        {
            GameObject.Destroy(target);
        }
        isPlaying = false;
        Debug.LogFormat("{0}: finish", name);
    }

    private LatLon GetLatLon(string s)
    {
        // "@id" keeps the object's current attached location. Any other string is parsed as a text
        // location by the game state.
        if (s == "@id")
        {
            return (LatLon)player.mapAttacher.latlon;
        }
        return Main.Instance.gameState.ParseTextLocation(s).latlon;
    }

    private void ApplyKey(int keyid)
    {
        if (keyid <= lastKeyApplied)
        {
            return;         // do not apply again
        }
        Debug.LogFormat("{0}: applying frame {1}", name, keyid);

        lastKeyApplied = keyid;
        var action = keys[keyid];

        // Any mode other than ignore sets the value outright. The matching snapshot field is
        // updated so the next key's blend starts from here.
        if (action.useAlpha != EasyKeyMode.ignore)
        {
            if (player.graphic)
            {
                player.graphic.color = player.graphic.color.setAlpha(action.alpha);
                alpha = player.graphic.color.a;
            }
        }

        // A color key replaces the whole color, including any alpha set just above.
        if (action.useColor != EasyKeyMode.ignore)
        {
            if (player.graphic)
            {
                color = player.graphic.color = action.color;
            }
        }

        if (action.useGroupAlpha != EasyKeyMode.ignore)
        {
            // Reading canvasGroup adds a CanvasGroup if the object has none.
            groupAlpha = player.canvasGroup.alpha = action.groupAlpha;
        }

        if (action.useImage != EasyKeyMode.ignore)
        {
            if (player.image)
            {
                player.image.sprite = action.sprite;
            }
        }

        if (action.useRotation != EasyKeyMode.ignore)
        {
            player.rectTransform.rotation = Quaternion.Euler(0, 0, action.rotation);
            rotation = action.rotation;
        }

        if (action.useScale != EasyKeyMode.ignore)
        {
            player.rectTransform.localScale = new Vector3(action.scale, action.scale, 0);
            scale = action.scale;
        }

        // When attaching to the map, the offset goes to the map attacher rather than the rect, and
        // the attacher is re-placed at the new location. The resulting anchored position becomes
        // the base for later offset keys.
        if (action.attachToMap != EasyKeyMode.ignore)
        {
            latLonOffset = player.mapAttacher.latLonOffset = action.latLonOffset;
            if (action.useOffset != EasyKeyMode.ignore)
            {
                offset = action.offset;
                player.mapAttacher.offset = action.offset;
            }
            loc = GetLatLon(action.loc);
            player.mapAttacher.Init(loc);
            player.mapAttacher.ForceUpdate();
            initialPosition = player.rectTransform.anchoredPosition;
        }
        else
        {
            // Without map attachment, the offset is relative to the position captured in Play or
            // after the last map attachment.
            if (action.useOffset != EasyKeyMode.ignore)
            {
                offset = action.offset;
                player.rectTransform.anchoredPosition = initialPosition + action.offset;
            }
        }
    }

    private void ApplyLerp(int keyid, float t)
    {
        var action = keys[keyid];
        // Only interpolate mode blends here. Other modes take effect when ApplyKey reaches this
        // key.
        if (action.useAlpha == EasyKeyMode.interpolate)
        {
            if (player.graphic)
            {
                player.graphic.color = player.graphic.color.setAlpha(Mathf.Lerp(alpha, action.alpha, t));
            }
        }
        if (action.useColor == EasyKeyMode.interpolate)
        {
            if (player.graphic)
            {
                player.graphic.color = Color.Lerp(color, action.color, t);
            }
        }
        if (action.useGroupAlpha == EasyKeyMode.interpolate)
        {
            player.canvasGroup.alpha = Mathf.Lerp(groupAlpha, action.groupAlpha, t);
        }
        if (action.useRotation == EasyKeyMode.interpolate)
        {
            // LerpAngle takes the shorter way round; for example, from 350 to 10 degrees it passes
            // through 0, not 180.
            player.rectTransform.rotation = Quaternion.Euler(0, 0, Mathf.LerpAngle(rotation, action.rotation, t));
        }
        if (action.useScale == EasyKeyMode.interpolate)
        {
            var newScale = Mathf.Lerp(scale, action.scale, t);
            player.rectTransform.localScale = new Vector3(newScale, newScale, 0);
        }   
        if (action.attachToMap == EasyKeyMode.interpolate)
        {
            player.mapAttacher.latLonOffset = Vector2.Lerp(latLonOffset, action.latLonOffset, t);
            if (action.useOffset == EasyKeyMode.interpolate)
            {
                player.mapAttacher.offset = Vector2.Lerp(offset, action.offset, t);
            }
            // The location is blended between the last applied location and this key's, and the
            // attacher is re-placed every frame.
            var latlon = Vector2.Lerp(loc, GetLatLon(action.loc), t);
            player.mapAttacher.Init(latlon);
            player.mapAttacher.ForceUpdate();
            initialPosition = player.rectTransform.anchoredPosition;
        }
        else
        {
            if (action.useOffset == EasyKeyMode.interpolate)
            {
                player.rectTransform.anchoredPosition = initialPosition + Vector2.Lerp(offset, action.offset, t);
            }
        }
    }

    /// <summary>
    /// Values as of the most recently applied key, or Play's starting state, used as blend start
    /// points.
    /// </summary>
    private int lastKeyApplied = -1;
    Vector2 initialPosition;
    float alpha;
    float groupAlpha;
    Vector2 offset;
    float rotation;
    float scale;
    Color color;
    LatLon loc;
    Vector2 latLonOffset;

    private void Animate()
    {
        // Before the first key's time, the target blends from its starting state toward key 0. For
        // example, key 0 at 2 s and 0.5 s elapsed gives t = 0.25.
        if (currentTime <= keys[0].absTime)
        {
            ApplyLerp(0, currentTime / keys[0].absTime);
            return;
        }

        for (int i = 0; i < keys.Length - 1; i++)
        {
            // Example: keys at 0, 1 and 3 s with 2 s elapsed match i = 1. That gives t =
            // (2-1)/(3-1) = 0.5, so keys 0 and 1 are applied if pending and key 2 is blended
            // halfway.
            if (keys[i].absTime <= currentTime && currentTime <= keys[i + 1].absTime)
            {
                var t = (currentTime - keys[i].absTime) / (keys[i + 1].absTime - keys[i].absTime);
                // Catches up any keys that a long frame skipped before blending.
                for (int j = this.lastKeyApplied + 1; j <= i; j++)
                {
                    ApplyKey(j);
                }
                ApplyLerp(i + 1, t);
                break;
            }
        }
    }
}

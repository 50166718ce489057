/*
 * Holds a list of timelines and plays them by name or all together. When destroyOnStop is set, it
 * destroys its own game object on the first frame in which none of its timelines is playing.
 */
using System.Collections.Generic;
using UnityEngine;

public class EasyAnimator : UIMonoBehaviour
{
    public List<EasyTimeline> timelines = new List<EasyTimeline>();
    public bool destroyOnStop;

    public void Play(string name)
    {
        foreach (var tl in timelines)
        {
            // Every timeline with a matching name plays, not just the first one.
            if (tl.name == name)
            {
                tl.Play();
            }
        }
    }
    public void PlayAll()
    {
        Debug.Log("EasyAnimator: Playing " + timelines.Count + " timelines");
        foreach (var tl in timelines)
        {
            tl.Play();
        }
    }

    private void Update()
    {
        if (destroyOnStop)
        {
            foreach (var tl in timelines)
            {
                if (tl.isPlaying)
                {
                    return;
                }
            }

            Debug.Log("EasyAnimator: Destroying");
            Destroy(gameObject);
        }
    }
}

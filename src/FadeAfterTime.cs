/*
 * Waits time seconds after Start, then asks the ContentView on this object to fade out and die.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FadeAfterTime : MonoBehaviour
{
    public float time = 5;
    void Start()
    {
        StartCoroutine(DieAfterTime());
    }
    IEnumerator DieAfterTime()
    {
        yield return new WaitForSeconds(time);
        GetComponent<ContentView>().FadeOutAndDie();
    }
}

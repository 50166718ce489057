/*
 * Waits one frame, then logs the seconds since application start and adds a "First frame" entry to
 * the loading log.
 */
using System.Collections;
using UnityEngine;

public class PrintTimeSinceStart : MonoBehaviour
{
    private IEnumerator Start()
    {
        yield return null;
        Debug.LogFormat("Game started {0:0.0} seconds ago.", Time.unscaledTime);
        LoadingLogger.AddMessage("First frame");
    }
}

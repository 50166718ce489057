/*
 * Keeps one static, timestamped loading log that any code can append to, and shows it in a Text
 * field every frame. Times count from application start because Initialize subtracts
 * Time.unscaledTime from the current clock.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class LoadingLogger : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance and every caller shares one log and one start time.
    /// </summary>
    static string log;
    static DateTime startTime;
    static bool isInitialized;

    public Text logUI;

    public static void Initialize()
    {
        if (isInitialized) { return; }
        // Backdates the start by the seconds already run, so timestamps measure from application
        // start.
        startTime = (DateTime.Now) - TimeSpan.FromSeconds(Time.unscaledTime);
        AddMessage("Loading...");
        isInitialized = true;
    }

    /// <summary>
    /// Elapsed time is measured from startTime, which holds the real start only once Initialize has
    /// run.
    /// </summary>
    public static void AddMessage(string message)
    {
        TimeSpan timeSinceStart = DateTime.Now.Subtract(startTime);
        log += $"\n{message} | {timeSinceStart.TotalSeconds:0.0} s";
        return;
    }

    /// <summary>
    /// Copies the whole log into logUI every frame, so logUI must be assigned.
    /// </summary>
    private void Update()
    {
        logUI.text = log;
    }
}
